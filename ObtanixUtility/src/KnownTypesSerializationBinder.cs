// Obtanix.Utility: a binder that lets a BinaryFormatter read only the types that the project's own files are made of.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Obtanix.Utility
{
    /// <summary>
    /// Binds the types of the given assemblies and the framework types their files hold (primitives, enums,
    /// strings, dates, nullables, arrays, and mscorlib's collections, comparers, cultures and encodings); any
    /// other type, and any delegate, stops the read with a SerializationException.
    /// </summary>
    public class KnownTypesSerializationBinder : SerializationBinder
    {
        private static readonly Type[] FrameworkTypes = { typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(Nullable<>) };
        private static readonly string[] FrameworkNamespaces = { "System.Collections", "System.Collections.Generic", "System.Globalization", "System.Text" };

        private readonly Assembly[] _assemblies;

        public KnownTypesSerializationBinder(params Assembly[] assemblies)
        {
            _assemblies = assemblies;
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsKnown(type))
            {
                throw new SerializationException("Unexpected type in file: " + typeName);
            }
            return type;
        }

        private bool IsKnown(Type type)
        {
            if (type.HasElementType)
            {
                return IsKnown(type.GetElementType());
            }
            if (typeof(Delegate).IsAssignableFrom(type) || !type.GetGenericArguments().All(IsKnown))
            {
                return false;
            }
            Type definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
            return definition.IsPrimitive || definition.IsEnum || FrameworkTypes.Contains(definition) || _assemblies.Contains(definition.Assembly)
                || (definition.Assembly == typeof(object).Assembly && FrameworkNamespaces.Contains(definition.Namespace));
        }
    }
}
