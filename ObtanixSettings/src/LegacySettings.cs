// What settings files written by older versions are read through.
using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Settings
{
    /// <summary>
    /// Binds type names of older settings files to the present types; other names bind as written.
    /// </summary>
    internal class LegacySerializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName.Equals("Obtanix.Sid.Descriptors.NullParameterName"))
            {
                return typeof(ParameterName);
            }
            return null;
        }
    }

    /// <summary>
    /// A basic parameter as files before version 15 held it; it hands on the parameter it carries.
    /// </summary>
    [Serializable]
    internal class ParameterClassConverter
    {
        public IParameter Parameter { get; protected set; }
    }

    [Serializable]
    internal class LogicManagerParameterClassConverter
    {
        public ILogicManagerParameter Parameter { get; protected set; }
    }
}
