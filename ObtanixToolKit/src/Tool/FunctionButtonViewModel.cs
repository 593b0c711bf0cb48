/*
 * Backs a button that invokes a device function described by a FunctionButtonDescriptor; text,
 * colours, font and images are read straight from that descriptor. When parameters become
 * available, the function descriptor and the parameter document are looked up and stored.
 * GetParameter and Execute read _functionDescriptor, so they depend on that lookup having
 * succeeded. Execute may first ask the user for confirmation, then switches to the
 * write-in-progress state and starts a FunctionWrite whose callbacks return the button to the
 * connected state. Incoming values of the invoke parameter keep the button shown as busy while
 * that value is above zero.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

using Obtanix.Localize;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    using Fonts;

    public class FunctionButtonViewModel : SingleParameterComponentViewModel
    {
        public FunctionButtonViewModel(FunctionButtonDescriptor descriptor, DataAccess.ParameterDocumentUserRegistry registry, DataAccess.ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider, IUserInteraction userInteraction, ISynchronizeInvoke synchronizer)
            : base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            _userInteraction = userInteraction;
            _synchronizer = synchronizer;

            Initialize();
        }

        public LocalizedString ButtonText
        {
            get
            { return this._descriptor.ButtonText; }
        }

        public SerializableColor TextColor
        {
            get
            { return this._descriptor.TextColor; }
        }

        public SerializableColor ButtonColor
        {
            get
            { return this._descriptor.ButtonColor; }
        }

        public SerializableFontSize FontSize
        {
            get
            { return this._descriptor.FontSize; }
        }

        /// <summary>
        /// A new SerializableImage wrapper is built on each get; null when the descriptor has no
        /// image.
        /// </summary>
        public SerializableImage Image
        {
            get
            {
                if (this._descriptor.Image != null)
                {
                    return new SerializableImage(this._descriptor.Image);
                }
                
                return null;
            }
        }

        /// <summary>
        /// Greyscale version of Image, also built from a fresh wrapper on each get; null without an
        /// image.
        /// </summary>
        public SerializableImage GreyscaleImage
        {
            get
            {
                if (this._descriptor.Image != null)
                {
                    return new SerializableImage(this._descriptor.Image).AsGreyscale;
                }
                
                return null;
            }
        }

        public override void ParametersAvailable(DataAccess.IParameterDocument paramDocument, DataAccess.IParameterPollingGroup pollingGroup)
        {
            // Because of the as-cast, an unknown name and a descriptor of another type both give
            // null.
            this._functionDescriptor = paramDocument.FunctionDescriptor(this._descriptor.ParameterName) as FunctionDescriptor;

            if (this._functionDescriptor == null)
            {
                // The base is then not called and no document is stored, so the button stays in
                // the design-error state.
                this.SetInErrorState(DataAccess.ParameterStatus.DesignError);
                return;
            }

            this._parameterDocument = paramDocument;
            base.ParametersAvailable(paramDocument, pollingGroup);
        }		

        /// <summary>
        /// Always true; assignments are ignored.
        /// </summary>
        public override bool UpdateContinuously
        {
            get
            { return true; }
            set
            {}
        }

        /// <summary>
        /// The button always counts as writable; assigning ReadOnly throws.
        /// </summary>
        public override bool ReadOnly
        {
            get
            { return false; }
            set
            { throw new InvalidOperationException("Function button cannot be set to readonly."); }
        }

        public void Execute()
        {
            // A "No" answer calls WriteFinished to restore the connected state without starting
            // any write.
            if (this._functionDescriptor.RequiresConfirmation)
            {
                bool userSaysYes = this._userInteraction.AskUserYesNo(this.ButtonText.ToString(),
                    LocalizedFunctionConfirmationMessage.Get(this._descriptor.ConfirmationMessage, this._functionDescriptor).ToString());
                                
                if (!userSaysYes)
                {
                    this.WriteFinished();
                    return;
                }                
            }

            // The busy state is set before the write starts, so the callbacks that restore the
            // connected state come after it.
            this.SetWriteInProgressState();

            // The FunctionWrite object is not kept; its outcome arrives only through the success
            // and error lambdas.
            new DataAccess.FunctionWrite(this._functionDescriptor, null, () => this.WriteFinished(),
                error => this.WriteFailed(error), this._parameterDocument, this._synchronizer, null);
        }

        private void WriteFinished()
        {
            // If the parameter has been unassigned in the meantime, the state is left unchanged.
            if (this.Parameter == null)
            { return; }

            this.SetConnectedState();
        }

        private void WriteFailed(string error)
        {
            // The error is shown first, even when the parameter is already gone.
            this._userInteraction.DisplayError("Error", error);

            if (this.Parameter == null)
            { return; }

            this.SetConnectedState();
        }

        /// <summary>
        /// True when connected and the invoke parameter holds a value above zero; for example a
        /// value of 1 makes SetValue choose the write-in-progress state.
        /// </summary>
        private bool FunctionExecuting
        {
            get
            { return this.Status == DataAccess.ParameterStatus.Connected && this.Parameter.IsValued && this.Parameter.TextValue.AsInt() > 0; }
        }

        protected override void SetValue(DataAccess.IBasicOrArrayParameter parameter)
        {
            // The displayed value is updated first; a read- or write-restricted parameter then
            // keeps whatever state it already has.
            SetValue(this.ValueAsString(parameter));

            if (this.Parameter.IsReadRestricted || this.Parameter.IsWriteRestricted)
            { return; }

            if (this.FunctionExecuting)
            {
                this.SetWriteInProgressState();
                return;
            }
            
            this.SetConnectedState();
        }

        protected override void ParameterAssigned(DataAccess.IBasicOrArrayParameter parameter)
        {}

        protected override void ParameterUnassigned()
        {
            // Dropped when the parameter goes away; ParametersAvailable stores it again.
            this._parameterDocument = null;
        }

        protected override DataAccess.IBasicOrArrayParameter GetParameter(DataAccess.IParameterDocument paramDocument)
        {
            // Needs _functionDescriptor, which ParametersAvailable sets.
            return paramDocument.FunctionParameter(this._descriptor.ParameterName, this._functionDescriptor.InvokeParameterDescriptor.Name);
        }

        protected override bool ParameterIsCompatible(DataAccess.IBasicOrArrayParameter parameter)
        {
            // Only a writable invoke parameter is accepted.
            return parameter.IsWriteable;
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            // A changed Image also changes its greyscale copy, which needs its own notification.
            if (e.PropertyName.Equals("Image"))
            {
                this.SignalPropertyChanged(() => this.GreyscaleImage);
            }
        }

        protected override void OnStatusChanged(DataAccess.ParameterStatus newStatus)
        {
            base.OnStatusChanged(newStatus);

            // Both images are announced again on every status change.
            this.SignalValueChanged();
        }

        private void SignalValueChanged()
        {
            this.SignalPropertyChanged(() => this.Image);
            this.SignalPropertyChanged(() => this.GreyscaleImage);
        }

        private readonly FunctionButtonDescriptor _descriptor;

        private readonly IUserInteraction _userInteraction;
        private readonly ISynchronizeInvoke _synchronizer;

        /// <summary>
        /// Null until ParametersAvailable runs, and stays null when the lookup fails.
        /// </summary>
        private FunctionDescriptor _functionDescriptor;
        private DataAccess.IParameterDocument _parameterDocument;
    }
}
