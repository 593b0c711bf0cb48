using System;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Read-only view model over a label descriptor. Every property reads straight from the
    /// descriptor, so nothing is cached here.
    /// </summary>
    public class ToolLabelViewModel : ComponentViewModelBase
    {
        private readonly ToolLabelDescriptor _descriptor;


        public ToolLabelViewModel(ToolLabelDescriptor descriptor, IServiceProvider serviceProvider)
            : base(descriptor, serviceProvider, false)
        {
            _descriptor = descriptor;
        }


        /// <summary>
        /// Gets the text to be displayed within the label.
        /// </summary>
        public string LocalizedText
        {
            // Only trailing carriage returns and line feeds are trimmed. For example, "A\r\nB\r\n"
            // becomes "A\r\nB", and the inner line break is kept.
            get
            {
                // When Obtanix.ToolKit.Tool.ToolLabelViewModel.LocalizedText is used as a WinFormsStaticTextViewModel.StaticText,
                // it will autosize to include extra, empty lines of text if there is a new line at the end of the string. To correct
                // this the new line characters are trimmed from the end of the string. The multiline property comes from the
                // Obtanix.ToolKit.Tool.WinFormsStaticTextViewModel.MLString binding.
                return _descriptor.LocalizedText.ToString().TrimEnd(new[] { '\r', '\n' });
            }
        }

        public ColorRepresentations.SerializableColor TextColor
        {
            get { return _descriptor.TextColor; }
        }

        public Fonts.SerializableFont Font
        {
            get { return _descriptor.Font; }
        }

        /// <summary>
        /// Gets the direciton of the text . Normal mean horizontal.
        /// </summary>
        public ToolLabelDescriptor.TextDir TextDirection
        {
            get { return _descriptor.TextDirection; }
        }

        public Alignment.SerializableContentAlignment TextAlign
        {
            get { return _descriptor.TextAlign; }
        }
    }
}
