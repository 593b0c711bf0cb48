/*
 * Builds XML elements into a target XmlDocument, placing each one under the node on top of a
 * stack. Derived code pushes a parent node, adds elements with up to two attributes through the
 * AddNode overloads, and pops the parent when done. Attribute values are written as text: null
 * becomes an empty string, a LocalizedString gives its default text, and anything else is
 * formatted with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Obtanix.Localize;

namespace Obtanix.ToolKit.ToolSpecification
{
    internal class XmlRenderer
    {
        /// <summary>
        /// Shared with derived classes, and every element and attribute is created from it, so all
        /// added nodes belong to this document.
        /// </summary>
        protected XmlDocument _doc;
        private const string NullString = "";
        private Stack<XmlNode> _usedNodesStack = new Stack<XmlNode>();

        public XmlRenderer(XmlDocument targetDoc)
        {
            _doc = targetDoc;
        }

        protected XmlNode CurrentNode
        {
            get
            {
                // An empty stack returns null rather than throwing, so AddNode needs at least one
                // pushed node before it can append anything.
                if (_usedNodesStack.Count == 0)
                    return null;
                return _usedNodesStack.Peek();
            }
        }

        protected void PushNode(XmlNode node)
        {
            _usedNodesStack.Push(node);
        }

        protected void PopNode()
        {
            // Each pop must match an earlier push, and an unmatched pop throws instead of leaving
            // the stack state unclear.
            if (_usedNodesStack.Count == 0)
                throw new InvalidXmlRendererNavigationException("There is no node to pop. Make sure you have a corresponding push action");
            _usedNodesStack.Pop();
        }

        protected XmlNode AddNode(string nodeTag)
        {
            // The new element is appended as the last child of the current node and returned, so a
            // caller can push it to nest further children.
            XmlNode node = _doc.CreateElement(nodeTag);
            CurrentNode.AppendChild(node);
            return node;
        }

        protected XmlNode AddNode(string nodeTag, string attrName, object attrValue)
        {
            XmlNode node = AddNode(nodeTag);
            AddAttribute(node, attrName, attrValue);
            return node;
        }

        protected XmlNode AddNode(string nodeTag, string attrName, object attrValue, string attrName2, object attrValue2)
        {
            XmlNode node = AddNode(nodeTag, attrName, attrValue);
            AddAttribute(node, attrName2, attrValue2);
            return node;
        }

        protected void AddAttribute(XmlNode node, string attrName, object attrValue)
        {
            XmlAttribute attribute = _doc.CreateAttribute(attrName);
            // Formatting goes through ToString below, so 1.5 is written as "1.5" under any culture
            // and null is written as an empty value.
            attribute.InnerText = ToString(attrValue);
            node.Attributes.Append(attribute);
        }

        private string ToString(object obj)
        {
            if (obj == null)
                return NullString;
            // This uses the default text of the LocalizedString, not a translation for the current
            // culture.
            if (obj is LocalizedString)
                return ((LocalizedString)obj).DefaultText;
            return Convert.ToString(obj, CultureInfo.InvariantCulture);
        }
    }
}
