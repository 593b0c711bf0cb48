// What settings files written by older versions are read through.
using System;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.Utility;

namespace Obtanix.Settings
{
    /// <summary>
    /// Binds type names of older settings files to the present types; other names bind as written, when
    /// they name a type that a settings file holds.
    /// </summary>
    internal class LegacySerializationBinder : KnownTypesSerializationBinder
    {
        public LegacySerializationBinder()
            : base(typeof(SettingsFile).Assembly, typeof(IParameter).Assembly, typeof(ParameterName).Assembly)
        {
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName.Equals("Obtanix.Sid.Descriptors.NullParameterName"))
            {
                return typeof(ParameterName);
            }
            return base.BindToType(assemblyName, typeName);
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
