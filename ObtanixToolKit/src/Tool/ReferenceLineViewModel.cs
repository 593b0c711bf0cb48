/*
 * Exposes a reference line's value as a double and its color for display.
 */
using Obtanix.ToolKit.ColorRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class ReferenceLineViewModel
    {
        private readonly ReferenceLine.ReferenceLine _referenceLine;

        public ReferenceLineViewModel(ReferenceLine.ReferenceLine referenceLine)
        {
            _referenceLine = referenceLine;
        }

        public double Value
        {
            // Constant lines use their constant value. Parameter lines use the live value only
            // when the parameter exists and has a value. Every other case yields NaN, for example
            // a missing parameter gives double.NaN.
            get
            {
                if (_referenceLine.Type.Equals(ReferenceLine.ReferenceLine.ReferenceLineType.Constant))
                {
                    return System.Convert.ToDouble(_referenceLine.ConstantValue.Value);
                }
                if(!_referenceLine.ParameterDoesNotExist && _referenceLine.IsValued)
                    return System.Convert.ToDouble(_referenceLine.Value);
                
                return double.NaN;
            }
        }

        public SerializableColor Color
        {
            get { return _referenceLine.ReferenceLineColor; }
        }
    }
}
