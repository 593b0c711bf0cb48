/*
 * Ties a localizable confirmation message to the function descriptor it came from, so Get can keep
 * an existing message and its index while the descriptor is unchanged.
 */
using System;
using System.ComponentModel;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;

namespace Obtanix.Localize
{
    /// <summary>
    /// Stops a property grid from creating a message or converting other values into one.
    /// </summary>
    class LocalizedFunctionConfirmationMessageConverter : LocalizedStringConverter
    {
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return false;
        }
    }

    [TypeConverter(typeof(LocalizedFunctionConfirmationMessageConverter))]
    [Serializable]
    public class LocalizedFunctionConfirmationMessage : LocalizedString
    {
        private readonly FunctionDescriptor _descriptor;
        
        public LocalizedFunctionConfirmationMessage(FunctionDescriptor functionDescriptor)
            : base(functionDescriptor.ConfirmationMessage)
        {
            _descriptor = functionDescriptor;
        }

        public LocalizedFunctionConfirmationMessage(LocalizedFunctionConfirmationMessage confirmationMessage)
            : this(confirmationMessage, confirmationMessage.LocalizationIndex)
        {
        }

        /// <summary>
        /// Takes both the default text and the descriptor from the given message, with the supplied
        /// index; the one-argument form passes the message's own index.
        /// </summary>
        public LocalizedFunctionConfirmationMessage(LocalizedFunctionConfirmationMessage confirmationMessage, string localizationIndex)
            : base(confirmationMessage.DefaultText, localizationIndex)
        {
            _descriptor = confirmationMessage._descriptor;
        }

        public static LocalizedFunctionConfirmationMessage Get(LocalizedFunctionConfirmationMessage existing,
                                                               FunctionDescriptor functionDescriptor)
        {
            if (existing == null)
                return new LocalizedFunctionConfirmationMessage(functionDescriptor);
            return existing.GetLocalized(functionDescriptor);
        }

        /// <summary>
        /// An equal descriptor keeps this instance and its index; a different one yields a new
        /// message built from that descriptor's confirmation text.
        /// </summary>
        private LocalizedFunctionConfirmationMessage GetLocalized(FunctionDescriptor functionDescriptor)
        {
            if (!_descriptor.Equals(functionDescriptor))
                return new LocalizedFunctionConfirmationMessage(functionDescriptor);
            return this;
        }

        [Browsable(false)]
        public ParameterName Name
        {
            get { return _descriptor.Name; }
        }
        
    }
}
