using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// Lets a BinaryFormatter read only the types of the given assemblies and the framework types their
    /// files hold (primitives, enums, strings, dates, nullables, IP addresses, arrays, and mscorlib's generic
    /// collections and comparers); any other type, and any delegate, stops the read with a SerializationException.
    /// </summary>
    public class KnownTypesSerializationBinder : SerializationBinder
    {
        private static readonly Type[] FRAMEWORK_TYPES = { typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(Nullable<>), typeof(IPAddress) };
        private static readonly string[] FRAMEWORK_NAMESPACES = { "System.Collections.Generic" };

        private readonly Assembly[] mAssemblies;

        public KnownTypesSerializationBinder(params Assembly[] assemblies)
        {
            mAssemblies = assemblies;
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
            return definition.IsPrimitive || definition.IsEnum || FRAMEWORK_TYPES.Contains(definition) || mAssemblies.Contains(definition.Assembly)
                || (definition.Assembly == typeof(object).Assembly && FRAMEWORK_NAMESPACES.Contains(definition.Namespace));
        }
    }
}
