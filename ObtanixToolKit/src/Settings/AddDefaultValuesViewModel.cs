/*
 * Carries a conversion result and the user's choice about filling missing settings with default
 * values, which is set after construction.
 */
using Obtanix.Settings;

namespace Obtanix.ToolKit.Settings
{
    public class AddDefaultValuesViewModel
    {
        public AddDefaultValuesViewModel(ConversionResult result)
        {
            Result = result;
        }
        public UseDefaultValuesSelection AddMissingSettings { get; set; }
        public ConversionResult Result { get; private set; }
    }
}
