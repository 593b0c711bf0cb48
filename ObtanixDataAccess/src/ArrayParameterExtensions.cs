// Element-wise checks and arithmetic on array parameters, used by the ToolKit's array grids and lookup tables.
using System;
using System.Globalization;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    public static class ArrayParameterExtensions
    {
        private static IDataTypeDescriptor ElementType(IArrayParameter parameter)
        {
            return ((IArrayDescriptor)parameter.Descriptor.DataTypeDescriptor).DataTypeDescriptor;
        }

        private static TextValue Neighbour(IArrayParameter parameter, long index)
        {
            return parameter.IsValued && index >= 0 && index < parameter.Size ? parameter.GetElementValue((uint)index) : null;
        }

        /// <summary>
        /// True when the element type accepts the value, the value lies within the array's limits and, for a
        /// monotonic array, between the neighbouring elements.
        /// </summary>
        public static bool IsValidValue(this IArrayParameter parameter, uint index, TextValue value)
        {
            IDataTypeDescriptor elementType = ElementType(parameter);
            if (value == null || !elementType.CanParse(value))
                return false;
            var numeric = elementType as INumericDescriptor;
            if (numeric != null && !BasicParameter.IsWithinConstant(numeric, parameter.Descriptor.Minimum, parameter.Descriptor.Maximum, value))
                return false;
            if (!parameter.IsMonotonicRestricted || numeric == null)
                return true;
            TextValue previous = Neighbour(parameter, (long)index - 1);
            TextValue next = Neighbour(parameter, (long)index + 1);
            return (previous == null || numeric.Compare(previous, value) <= 0)
                && (next == null || numeric.Compare(value, next) <= 0);
        }

        /// <summary>
        /// The array's write constraint; for a monotonic array also the neighbouring elements the value must lie between.
        /// </summary>
        public static string GetWriteConstraintString(this IArrayParameter parameter, uint index, string numberFormat, CultureInfo cultureInfo)
        {
            string constraint = parameter.GetWriteConstraintString(numberFormat, cultureInfo);
            var numeric = ElementType(parameter) as INumericDescriptor;
            if (!parameter.IsMonotonicRestricted || numeric == null || parameter.Descriptor.IsReadOnly)
                return constraint;
            TextValue previous = Neighbour(parameter, (long)index - 1);
            TextValue next = Neighbour(parameter, (long)index + 1);
            string between = previous != null && next != null
                ? "Between " + numeric.Format(previous, numberFormat, cultureInfo) + " and " + numeric.Format(next, numberFormat, cultureInfo)
                : previous != null ? "At least " + numeric.Format(previous, numberFormat, cultureInfo)
                : next != null ? "At most " + numeric.Format(next, numberFormat, cultureInfo)
                : string.Empty;
            return constraint.Length == 0 ? between : between.Length == 0 ? constraint : constraint + "; " + between;
        }

        public static string GetAddedValue(this IArrayParameter parameter, uint index, TextValue operand, string numberFormat, CultureInfo cultureInfo)
        {
            return Numeric(parameter).Add(parameter.GetElementValue(index), numberFormat, cultureInfo, operand);
        }

        public static string GetSubtractedValue(this IArrayParameter parameter, uint index, TextValue operand, string numberFormat, CultureInfo cultureInfo)
        {
            return Numeric(parameter).Subtract(parameter.GetElementValue(index), numberFormat, cultureInfo, operand);
        }

        public static string GetMultipliedValue(this IArrayParameter parameter, uint index, TextValue operand, string numberFormat, CultureInfo cultureInfo)
        {
            return Numeric(parameter).Multiply(parameter.GetElementValue(index), numberFormat, cultureInfo, operand);
        }

        public static string GetDividedValue(this IArrayParameter parameter, uint index, TextValue operand, string numberFormat, CultureInfo cultureInfo)
        {
            return Numeric(parameter).Divide(parameter.GetElementValue(index), numberFormat, cultureInfo, operand);
        }

        /// <summary>
        /// The position of the first element not below the value in an ascending array (the upper
        /// breakpoint bracketing it). With clampToInterior the result lies in 1..Size-1, so that the
        /// elements at result-1 and result always exist.
        /// </summary>
        public static int AscendingLookup(this IArrayParameter parameter, TextValue value, bool clampToInterior)
        {
            INumericDescriptor numeric = Numeric(parameter);
            TextValue[] elements = parameter.TextValue.Elements;
            int index = 0;
            while (index < elements.Length && numeric.Compare(elements[index], value) < 0)
                index++;
            return clampToInterior ? Math.Max(1, Math.Min(index, elements.Length - 1)) : index;
        }

        private static INumericDescriptor Numeric(IArrayParameter parameter)
        {
            var numeric = ElementType(parameter) as INumericDescriptor;
            if (numeric == null)
                throw new InvalidOperationException(parameter.Name + " does not hold numbers.");
            return numeric;
        }
    }
}

namespace Obtanix.DataAccess
{
    public static class BasicParameterExtensions
    {
        /// <summary>
        /// The parameter for a user that subscribes and polls on its own. Parameters keep no state
        /// per user (values and times live in the shared cache), so this is the parameter itself.
        /// </summary>
        public static IBasicParameter Clone(this IBasicParameter parameter)
        {
            return parameter;
        }
    }
}
