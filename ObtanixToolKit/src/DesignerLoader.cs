/*
 * Derives a CodeDom designer loader whose Write, Parse, CodeDomProvider and TypeResolutionService
 * overrides each throw a plain Exception when reached.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// A base-class step that calls any of these four members therefore passes that Exception up to
    /// the designer host.
    /// </summary>
    internal class DesignerLoader : CodeDomDesignerLoader
    {
        #region Implementation

        protected override void Write(CodeCompileUnit unit)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected override CodeCompileUnit Parse()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected override CodeDomProvider CodeDomProvider
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        protected override ITypeResolutionService TypeResolutionService
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion
    }
}
