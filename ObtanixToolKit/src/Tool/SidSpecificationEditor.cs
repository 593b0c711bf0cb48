/*
 * Property-grid editor that sets the SID specification by opening a modal selector dialog.
 * EditValue takes the SettingsView being edited, looks up the owning DesignToolsView through it,
 * and delegates to the first SetSpecification overload. A second overload applies a chosen
 * document to a device application in an online view. Both overloads share SelectSidDocument,
 * which returns null on cancel or when the file cannot be read. Both collect compatibility
 * messages in a UserMessagesViewModel that is shown only when it has something to display.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Windows;
    using Obtanix.Sid;
    using DataAccess;
    using Design;
    using SidSelection;
    using ToolKit;
    using Settings;
    using ToolGraph;


    public class SidSpecificationEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // context.Instance is cast directly, so the edited object must be a SettingsView; the
            // same object also serves as the service provider.
            SettingsView settingsEditor = (SettingsView) context.Instance;
            DesignToolsView owner = (DesignToolsView) settingsEditor.GetService(typeof (DesignToolsView));

            return SetSpecification(settingsEditor, owner, settingsEditor);
        }

        public string SetSpecification(IServiceProvider serviceProvider, DesignToolsView owner, SettingsView settingsEditor)
        {
            ISidDocument sidDoc = SelectSidDocument(serviceProvider, owner);

            // On cancel or failure the current specification is returned unchanged, so the grid
            // keeps its old value.
            if (sidDoc == null) return settingsEditor.Specification;

            UserMessagesViewModel setSpecMessages = new UserMessagesViewModel(new ToolIncompatibilityReportView(), owner, settingsEditor);

            settingsEditor.ChangeSidSpecification(sidDoc, ((DesignToolsViewModel)owner.DataContext).SynchronizingObject, setSpecMessages);

            // The report is opened with Show, so it does not block; the device overload below uses
            // ShowDialog instead.
            if (setSpecMessages.DisplayMessages) setSpecMessages.Show();

            return sidDoc.Specification;
        }

        public string SetSpecification(IServiceProvider serviceProvider, DesignToolsView owner, OnlineView onlineView, DesignedDeviceApplication deviceApplication)
        {
            ISidDocument sidDoc = SelectSidDocument(serviceProvider, owner);

            if (sidDoc != null)
            {
                UserMessagesViewModel setSpecMessages = new UserMessagesViewModel(new ToolIncompatibilityReportView(), owner, serviceProvider);

                onlineView.SetDeviceSidDocument(deviceApplication, sidDoc, setSpecMessages, ((DesignToolsViewModel)owner.DataContext).SynchronizingObject);

                if (setSpecMessages.DisplayMessages) setSpecMessages.ShowDialog();
            }

            // The device application's specification is returned in both cases: after
            // SetDeviceSidDocument has run, or untouched when nothing was selected.
            return deviceApplication.Specification;
        }

        private ISidDocument SelectSidDocument(IServiceProvider provider, Window owner)
        {
            try
            {
                SidSpecSelectorViewModel viewModel = new SidSpecSelectorViewModel(new SidSpecSelectorView(), provider, owner);

                // The dialog result reports whether the user canceled; only an accepted dialog
                // yields the selected document.
                return viewModel.ShowDialog().Canceled ?
                    null :
                    viewModel.SidDocument;
            }
            catch (FormatException)
            {
                // A FormatException while showing the selector means the SID file could not be
                // opened; the user is told, and null is returned just as for a cancel.
                IUserInteraction userInteraction = (IUserInteraction)provider.GetService(typeof (IUserInteraction));
                userInteraction.InformUser(System.Windows.Forms.Application.ProductName, "Error: unable to open SID file. Check the diagnostics log for more information.");
            }

            return null;
        }
    }
}
