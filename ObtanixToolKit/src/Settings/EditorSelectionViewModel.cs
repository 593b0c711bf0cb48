/*
 * Backs the dialog that lets the user pick one editor factory for a settings file. The instruction
 * text depends on the constructor: the three-argument one says several compatible editors exist,
 * while the one taking a settings file says none are compatible and names the file's device
 * application. The list binds to SettingsEditors and the choice to SelectedEditorFactory;
 * CanSelectEditor enables the command only once something is selected. SelectEditor itself does no
 * work, so the choice stays in SelectedEditorFactory.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using static Obtanix.ToolKit.Settings.SettingsEditorFactory;
using Signal = Obtanix.ToolKit.Tool.NotificationExtensions;

namespace Obtanix.ToolKit.Settings
{
    internal class EditorSelectionViewModel : Obtanix.ToolKit.WpfUtility.DialogViewModel, INotifyPropertyChanged
    {
        private const string MultipleCompatibleEditorsMessage =
            "There is more than one compatible editor in this tool for this Settings file.\n\nSelect the editor you wish to open the file in.";

        private const string NoCompatibleEditorsMessage =
            "The selected file is associated with device application: \n {0}.\n\nThere are no compatible editors in this tool.  Some settings may be unavailable.\n\nSelect the editor you wish to open the file in.";

        public event PropertyChangedEventHandler PropertyChanged;

        private IEditorFactory _selectedEditorFactory;

        public EditorSelectionViewModel(Window view,
            Window owner,
            IEnumerable<IEditorFactory> settingsEditors)
            : base(view, owner)
        {
            SettingsEditors = settingsEditors;
            InstructionsText = MultipleCompatibleEditorsMessage;
        }

        public EditorSelectionViewModel(Window view,
            Window owner,
            IEnumerable<IEditorFactory> settingsEditors,
            Obtanix.Settings.SettingsFile settingsFile)
            : this(view, owner, settingsEditors)
        {
            // Uses the application description when it has text; an empty or whitespace
            // description falls back to the SID identifier's string form.
            string appDescription = string.IsNullOrWhiteSpace(settingsFile.ApplicationDescription)
                ? settingsFile.SidIdentifier.ToString()
                : settingsFile.ApplicationDescription;

            // Replaces the multiple-editors text set by the chained constructor.
            InstructionsText = string.Format(NoCompatibleEditorsMessage, appDescription);
        }

        public string InstructionsText { get; private set; }

        public IEditorFactory SelectedEditorFactory
        {
            get { return _selectedEditorFactory; }
            set
            { 
                _selectedEditorFactory = value; 
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedSettingsEditor" ));
            }
        }

        public IEnumerable<IEditorFactory> SettingsEditors { get; private set; }

        public void SelectEditor()
        {
        }

        public bool CanSelectEditor()
        {
            return SelectedEditorFactory != null;
        }
    }
}
