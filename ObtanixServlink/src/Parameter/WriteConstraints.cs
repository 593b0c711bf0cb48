using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    /// <summary>
    /// The write constraints WriteConstraintBuilder picks from: none, a string's, or a numeric
    /// range's.
    /// </summary>
    internal sealed class NullWriteConstraint : IWriteConstraint
    {
        public static readonly NullWriteConstraint SINGLETON = new NullWriteConstraint();
    }

    internal sealed class StringWriteConstraint : IWriteConstraint
    {
        public StringWriteConstraint(StringDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        public StringDescriptor Descriptor { get; }
    }

    internal sealed class RangeWriteConstraint : IWriteConstraint
    {
        public RangeWriteConstraint(ParameterDescriptor descriptor, IParameterDocument parameterDocument)
        {
            Descriptor = descriptor;
            ParameterDocument = parameterDocument;
        }

        public ParameterDescriptor Descriptor { get; }

        public IParameterDocument ParameterDocument { get; }
    }
}
