/*
 * Collects the names of parameters bound to nodes in a tool graph and packs them into one external
 * settings group. Both Build overloads fill a single list, either by walking every page in a
 * collection or by walking the descendants of one node, and then pass that list to GetGroup. The
 * walk looks up each bound name in the parameter document and keeps only names that resolve. It
 * also adds the base name of computed and bit-field parameters, and the list never holds the same
 * name twice.
 */
using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Utility class for compiling settings groups.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This entire class is new.")]
    internal class SettingsGroupBuilder
    {
        /// <summary>
        /// Build settings groups for editor parameters.
        /// </summary>
        public static GroupDescriptor Build(PageCollection pages, IParameterDocument parameterDocument)
        {
            List<ParameterName> parameterNames = new List<ParameterName>();

            // Each page is walked as a Node root, and every page adds to the same list, so a name
            // bound on several pages appears only once.
            foreach (Page page in pages)
            {
                AddParameters(page, parameterNames, parameterDocument);
            }

            return GetGroup(parameterNames);
        }

        /// <summary>
        /// Build settings groups for offline parameters.
        /// </summary>
        public static GroupDescriptor Build(Node parent, IParameterDocument parameterDocument)
        {
            List<ParameterName> parameterNames = new List<ParameterName>();
            // Only the children of parent and their descendants are examined; parent itself is
            // never tested as a parameter associate.
            AddParameters(parent, parameterNames, parameterDocument);

            return GetGroup(parameterNames);
        }

        /// <summary>
        /// Recursive call to get all parameters for the page.
        /// </summary>
        private static void AddParameters(Node parent, List<ParameterName> parameterNames, IParameterDocument parameterDocument)
        {
            foreach (Node node in parent.Children)
            {
                // Recurses into the child before checking the child itself, so names from deeper
                // nodes are added before the child's own name.
                AddParameters(node, parameterNames, parameterDocument);

                IParameterAssociate parameterAssociate = node as IParameterAssociate;
                if (parameterAssociate != null)
                {
                    ParameterName parameterName = parameterAssociate.ParameterName;
                    IParameter parameter = GetParameter(parameterName, parameterDocument);
                    if (parameter != null)
                    {
                        // Uses a linear Contains on the list, which keeps first-seen order and
                        // removes duplicates.
                        if (!parameterNames.Contains(parameterName))
                        {
                            parameterNames.Add(parameterName);
                        }

                        IBasicParameter basicParameter = parameter as IBasicParameter;
                        if (basicParameter != null)
                        {
                            // Runs even when parameterName was already in the list, so its base
                            // names are checked again each time; the Contains checks in
                            // AddBaseIfDerived keep this from adding duplicates.
                            AddBaseIfDerived(basicParameter, parameterNames);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the parameter from all parameter document types.
        /// </summary>
        private static IParameter GetParameter(ParameterName parameterName, IParameterDocument parameterDocument)
        {
            // Tries each kind of parameter in a fixed order (plain, array, table, logic manager,
            // structure) and returns the first non-null result, so a name found as a plain
            // parameter is never looked up as an array.
            IParameter param = parameterDocument.Parameter(parameterName);
            if (param != null)
            {
                return param;
            }

            param = parameterDocument.GetArrayParameter(parameterName);
            if (param != null)
            {
                return param;
            }

            param = parameterDocument.GetTableParameter(parameterName);
            if (param != null)
            {
                return param;
            }

            param = parameterDocument.GetLogicManagerParameter(parameterName);
            if (param != null)
            {
                return param;
            }

            // Returned as is, so the method yields null when no lookup matches, and the caller
            // then skips that name.
            return parameterDocument.GetStructureParameter(parameterName);
        }

        /// <summary>
        /// Check the parameter to see if it is computed and if so add the base
        /// parameter.
        /// </summary>
        private static void AddBaseIfDerived(IBasicParameter parameter, List<ParameterName> parameterNames)
        {
            // For example, if the list holds X and X is computed from Y, the list becomes X, Y.
            // Base names added here are not looked up themselves, so their own bases are not
            // followed.
            if (parameter.Descriptor.IsComputed && !parameterNames.Contains(parameter.Descriptor.ComputedBaseParameterName))
            {
                parameterNames.Add(parameter.Descriptor.ComputedBaseParameterName);
            }

            if (parameter.Descriptor.IsBitField)
            {
                // Assumes a bit-field descriptor always carries an IBitFieldDataTypeDescriptor;
                // the cast throws if it does not.
                ParameterName bitFieldName = ((IBitFieldDataTypeDescriptor)parameter.Descriptor.DataTypeDescriptor).BaseParameterName;
                if (!parameterNames.Contains(bitFieldName))
                {
                    parameterNames.Add(bitFieldName);
                }
            }
        }

        /// <summary>
        /// Return a GroupDescriptor object for all parameters found.
        /// </summary>
        private static GroupDescriptor GetGroup(List<ParameterName> parameterNames)
        {
            // Every call produces a group with the fixed name "Group" and type External, holding
            // the names in the order they were collected.
            return new GroupDescriptor("Group", GroupDescriptor.GroupType.External, parameterNames);
        }
    }
}
