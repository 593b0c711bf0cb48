/*
 * Generates and validates component names: a new name is the type name plus the first unused
 * positive number, and a valid name is letters and digits beginning with a letter.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

namespace Obtanix.ToolKit
{
    internal class NameCreationService : INameCreationService
    {
        #region INameCreationService Members
        public string CreateName(IContainer container, Type dataType)
        {
            // Counting starts at 1: if Button1 and Button2 exist, the loop checks both, finds
            // Button3 free and returns it.
            int counter = 0;
            var name = dataType.Name;

            do
            {
                counter++;
            } while (container.Components[name + counter.ToString()] != null);

            return name + counter.ToString();
        }

        public bool IsValidName(string name)
        {
            if (name == null || name.Length == 0)
            {
                return false;
            }

            // With a leading letter required and every character a letter or digit, names such as
            // 1Label or my_label are rejected.
            if (!Char.IsLetter(name, 0))
            {
                return false;
            }

            if (name.StartsWith("_"))
            {
                return false;
            }

            for (int i = 0; i < name.Length; ++i)
            {
                if (!Char.IsLetterOrDigit(name, i))
                {
                    return false;
                }
            }

            return true;
        }

        public void ValidateName(string name)
        {
            if (!IsValidName(name))
            {
                throw new ArgumentException("Invalid name: " + name);
            }
        }
        #endregion
    }
}
