using System;
using System.Collections.Generic;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.Sid;

namespace Obtanix.ToolKit.Tool.LogicManager
{
    /// <summary>
    /// Text of a logic manager value with each input shown by its localized enumeration text.
    /// </summary>
    public static class LogicManagerValueExtensions
    {
        public static string ToString(this LogicManagerValue value, LocalizedEnumeration[] inputEnumerations)
        {
            TextValue elements = value.TextValue;
            if (elements == null)
                return string.Empty;
            var parts = new List<string>();
            for (int i = 0; i < 3; i++)
            {
                string input = elements[7 + i].AsString();
                if (inputEnumerations != null && i < inputEnumerations.Length && inputEnumerations[i] != null)
                {
                    // The device sends the input's number; the enumeration looks elements up by name.
                    LocalizedEnumeration.Element element = Array.Find(inputEnumerations[i].Elements, e => e.NonLocalizedElement.Value.ToString() == input);
                    input = inputEnumerations[i].GetDisplayString(element == null ? input : element.DefaultText);
                }
                if (i > 0)
                    parts.Add(((LogicManagerValue.BinaryOperator)elements[2 * i + 1].AsInt()).ToString());
                var unary = (LogicManagerValue.UnaryOperator)elements[2 + 2 * i].AsInt();
                parts.Add(unary == LogicManagerValue.UnaryOperator.None ? input : unary + " " + input);
            }
            return string.Join(" ", parts.ToArray());
        }
    }
}
