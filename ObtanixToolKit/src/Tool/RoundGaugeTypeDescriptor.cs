/*
 * Builds the fixed set of property descriptors a property grid shows for a round gauge panel
 * descriptor and hands it to the ControlDescriptorTypeDescriptor base constructor. Gauge-specific
 * entries (identifier, sweep, needle and foreground colors, face fill, border, minimum, maximum,
 * multiplier) come from the local factory methods here. Number format, units, device, parameter
 * name, location and size come from inherited helpers that take the owning type. Each entry
 * carries a category ("Appearance" or "Data"), the property name on RoundGaugePanelDescriptor, a
 * display name where one is given, and a description.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Gradients;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Provides the property descriptors for a <see cref="RoundGaugePanelDescriptor"/>.
    /// </summary>
    internal class RoundGaugeTypeDescriptor : ControlDescriptorTypeDescriptor
    {
        /// <summary>
        /// GetPropertyDescriptors is static because it has to run before the base constructor,
        /// which receives the finished collection.
        /// </summary>
        public RoundGaugeTypeDescriptor(RoundGaugePanelDescriptor descriptor)
            : base(GetPropertyDescriptors(descriptor)) { }

        /// <summary>
        /// Provides the property descriptors for this type descriptor.
        /// </summary>
        /// <param name="descriptor">The round gauge descriptor to get the property descriptors for.</param>
        private static PropertyDescriptorCollection GetPropertyDescriptors(RoundGaugePanelDescriptor descriptor)
        {
            // The collection keeps the order of this list; the Appearance entries are listed
            // first, the inherited data-source entries next, then the numeric Data entries, with
            // location and size last.
            return new PropertyDescriptorCollection(
                new List<PropertyDescriptor>
                {
                    CreateGaugeIdentifierPropertyDescriptor(),
                    CreateSweepColorPropertyDescriptor(),
                    CreateNeedleColorPropertyDescriptor(),
                    CreateForegroundColorPropertyDescriptor(),
                    CreateFaceFillPropertyDescriptor(),
                    CreateShowBorderPropertyDescriptor(),
                    CreateNumberFormatPropertyDescriptor(typeof(RoundGaugePanelDescriptor)),
                    CreateUnitsPropertyDescriptor(typeof(RoundGaugePanelDescriptor)),
                    CreateDevicePropertyDescriptor(typeof(RoundGaugePanelDescriptor)),
                    CreateParameterNamePropertyDescriptor(typeof(RoundGaugePanelDescriptor)),
                    CreateMinimumPropertyDescriptor(),
                    CreateMaximumPropertyDescriptor(),
                    CreateMultiplierPropertyDescriptor(),
                    CreateLocationPropertyDescriptor(typeof(RoundGaugePanelDescriptor)),
                    CreateSizePropertyDescriptor(typeof(RoundGaugePanelDescriptor))
                }.ToArray());
        }

        /// <summary>
        /// Uses the helper named for a default display name, so only the property name "Identifier"
        /// is passed and no separate display text; the value type is LocalizedString rather than a
        /// plain string.
        /// </summary>
        protected static PropertyDescriptor CreateGaugeIdentifierPropertyDescriptor(bool includeInSmartTag = false)
        {
            return CreatePropertyDescriptorDefaultDisplayName(typeof(RoundGaugePanelDescriptor),
                typeof(LocalizedString), "Appearance", "Identifier",
                "The name displayed on the gauge.", suppressPropertyChanged: true);
        }

        /// <summary>
        /// The trailing true here and on NeedleColor, against false on ForegroundColor, FaceFill
        /// and ShowBorder, is a flag whose meaning is set by the base CreatePropertyDescriptor.
        /// </summary>
        protected static PropertyDescriptor CreateSweepColorPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(RoundGaugePanelDescriptor),
                typeof(SerializableColor), "Appearance",
                "SweepColor", "Sweep Color",
                "The color of the sweep.", true);
        }

        protected static PropertyDescriptor CreateNeedleColorPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(RoundGaugePanelDescriptor),
                typeof(SerializableColor), "Appearance",
                 "NeedleColor", "Needle Color",
                   "The color of the needle.", true);
        }

        /// <summary>
        /// One color covers tick marks, graduation text and units together, so they cannot be
        /// colored apart through this entry.
        /// </summary>
        protected static PropertyDescriptor CreateForegroundColorPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(RoundGaugePanelDescriptor),
                typeof(SerializableColor), "Appearance",
                 "ForegroundColor", "Foreground Color",
                   "The color of the tick marks, graduation text, and units.", false);
        }

        /// <summary>
        /// Unlike the three color entries, the face takes a SerializableGradient, so the fill can
        /// be more than one color.
        /// </summary>
        protected static PropertyDescriptor CreateFaceFillPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(RoundGaugePanelDescriptor),
                typeof(SerializableGradient), "Appearance",
                 "FaceFill", "Face Fill",
                 "The fill style of the gauge face.", false);
        }

        /// <summary>
        /// A plain bool entry; its description says it draws a border around the whole component.
        /// </summary>
        protected static PropertyDescriptor CreateShowBorderPropertyDescriptor()
        {
            return CreatePropertyDescriptor(typeof(RoundGaugePanelDescriptor),
                typeof(bool), "Appearance",
                 "ShowBorder", "Show Border",
                 "Determines if the border is drawn around the entire component.", false);
        }

        /// <summary>
        /// Creates a <see cref="PropertyDescriptor"/> for the <see cref="RoundGaugePanelDescriptor.MinimumValue"/> property.
        /// </summary>
        protected static PropertyDescriptor CreateMinimumPropertyDescriptor()
        {
            // Minimum, maximum and multiplier all set suppressPropertyChanged and give defaults 0,
            // 1000 and 1, so a fresh gauge spans 0 to 1000; nothing here checks that the minimum
            // stays below the maximum.
            return CreatePropertyDescriptorDefaultDisplayName(typeof(RoundGaugePanelDescriptor),
                typeof(float), "Data", "MinimumValue",
                "The minimum displayed value.", suppressPropertyChanged: true, defaultValue: 0);
        }

        /// <summary>
        /// Creates a <see cref="PropertyDescriptor"/> for the <see cref="RoundGaugePanelDescriptor.MaximumValue"/>.
        /// </summary>
        protected static PropertyDescriptor CreateMaximumPropertyDescriptor()
        {
            return CreatePropertyDescriptorDefaultDisplayName(typeof(RoundGaugePanelDescriptor),
                typeof(float), "Data", "MaximumValue",
                "The maximum displayed value.", suppressPropertyChanged: true, defaultValue: 1000);
        }

        /// <summary>
        /// Creates a <see cref="PropertyDescriptor"/> for the <see cref="RoundGaugePanelDescriptor.Multiplier"/> property.
        /// </summary>
        protected static PropertyDescriptor CreateMultiplierPropertyDescriptor()
        {
            // The multiplier is a float with default 1, grouped under "Data" with the range
            // bounds.
            return CreatePropertyDescriptorDefaultDisplayName(typeof(RoundGaugePanelDescriptor),
                typeof(float), "Data", "Multiplier",
                "The multiplier used in the gauge.", suppressPropertyChanged: true, defaultValue: 1);
        }
    }
}
