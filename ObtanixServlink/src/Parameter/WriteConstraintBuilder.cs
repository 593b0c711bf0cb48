/*
 * Chooses a write constraint for a parameter. A null descriptor gets the shared null constraint
 * and string types get a string constraint. Other types get a range constraint only when both
 * minimum and maximum are set, otherwise the null constraint.
 */
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Servlink.Parameter
{
    internal static class WriteConstraintBuilder
    {
        public static IWriteConstraint Build(ParameterDescriptor pd, IParameterDocument paramDocument)
        {
            if (pd == null)
            {
                return NullWriteConstraint.SINGLETON;
            }
            if (pd.DataTypeDescriptor is StringDescriptor)
            {
                return new StringWriteConstraint((StringDescriptor) pd.DataTypeDescriptor);
            }
            if ((pd.Maximum != null) && (pd.Minimum != null))
            {
                return new RangeWriteConstraint(pd, paramDocument);
            }
            return NullWriteConstraint.SINGLETON;
        }
    }
}
