/*
 * Dialog view model for saving a chosen subset of a settings file's parameters as a new partial
 * settings file and opening it in an editor. The constructor derives the display name, preloads
 * the load-message panel with a default message and warning, and builds a tree of checkable nodes
 * from the file's visible parameters. Tree node changes trigger a command requery, so
 * CanCreatePartialSettingsFile is evaluated again. CreatePartialSettingsFile then collects the
 * checked parameter nodes, copies the notes and load-message choices onto a new SettingsFile, and
 * hands it to the SettingsEditorFactory.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Settings;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
    class PartialSettingsCreationViewModel : DialogViewModel, INotifyPropertyChanged
    {
        private string _notes;
        private bool _showMessageOnLoad;
        private bool _showWarningIcon;
        private string _messageText;
        private DelimitedNameTree _settingsParametersTree;
        private readonly SettingsFile _settingsFile;
        private readonly SettingsEditorFactory _settingsEditorFactory;
        private readonly ToolDocument _toolDocument;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Default load message preset when the dialog opens; the user can edit or disable it.
        /// </summary>
        private const string InitialPartialSettingsFileLoadMessage = "Please be aware that the settings being loaded are a subset of the application’s settings.";

        public PartialSettingsCreationViewModel(Window view, Window owner, SettingsFile settingsFile, SettingsEditorFactory settingsEditorFactory, ToolDocument toolDocument, IUserInteraction userInteraction)
            : base(view, owner)
        {
            _settingsFile = settingsFile;
            _settingsEditorFactory = settingsEditorFactory;
            _toolDocument = toolDocument;
            _userInteraction = userInteraction;
            // With no file path the name comes from SidSpecification, otherwise from the file
            // name; for example, a path ending in Pump.set gives "Pump Settings".
            SettingsName = string.IsNullOrWhiteSpace(_settingsFile.FilePath)?_settingsFile.SidSpecification + " Settings":Path.GetFileNameWithoutExtension(_settingsFile.FilePath) + " Settings";
            InitializePartialSettingsFileLoadMessagePropertiesPanel();
            PopulateTree();
        }

        public string SettingsName { get; private set; }

        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                SignalPropertyChanged("Notes");
            }
        }

        public DelimitedNameTree Parameters { get { return _settingsParametersTree; } }

        public bool ShowMessageOnLoad
        {
            get { return _showMessageOnLoad; }
            set
            {
                _showMessageOnLoad = value;
                SignalPropertyChanged("ShowMessageOnLoad");
            }
        }

        public bool ShowWarningIcon
        {
            get { return _showWarningIcon; }
            set
            {
                _showWarningIcon = value;
                SignalPropertyChanged("ShowWarningIcon");
            }
        }

        public string MessageText
        {
            get { return _messageText; }
            set
            {
                _messageText = value;
                SignalPropertyChanged("MessageText");
            }
        }

        /// <summary>
        /// If no checked parameter node is found, an error is shown and nothing is created.
        /// Otherwise the new file is built from the source file and the selection. A disabled load
        /// message is stored as null, and the warning flag is copied only when the message is
        /// enabled.
        /// </summary>
        public void CreatePartialSettingsFile()
        {
            IList<IParameter> partialSettings = GetPartialSettings();
            if (partialSettings.Count == 0)
            {
                _userInteraction.DisplayError("Error", "There are no settings selected to save.");
            }
            else
            {
                var settingsFile = new SettingsFile(_settingsFile, partialSettings) {Notes = Notes};
                if (ShowMessageOnLoad)
                {
                    settingsFile.LoadMessage = MessageText;
                    settingsFile.ShowLoadMessageAsWarning = ShowWarningIcon;
                }
                else
                {
                    settingsFile.LoadMessage = null;
                }

                _settingsEditorFactory.BuildSettingsEditorFromPartial(settingsFile, _toolDocument);
            }
        }

        /// <summary>
        /// True when any checkable node, folder or parameter, anywhere below a top-level node is
        /// checked. CreatePartialSettingsFile still reports an error if no parameter node itself is
        /// selected.
        /// </summary>
        public bool CanCreatePartialSettingsFile()
        {
            return _settingsParametersTree.Any(IsChildNodeChecked);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Depth-first search over the descendants of parentNode, stopping at the first checked
        /// ICheckableTreeNode.
        /// </summary>
        private bool IsChildNodeChecked(TreeNode parentNode)
        {
            foreach (var node in parentNode.Nodes)
            {
                if (node is ICheckableTreeNode && ((ICheckableTreeNode)node).IsChecked)
                {
                    return true;
                }

                if (IsChildNodeChecked(node))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Folder nodes come from CheckableFolderTreeNodeFactory, and each parameter whose IsHidden
        /// is false is added under its Name with a checkable parameter node. Hidden parameters
        /// never appear, so they can never be selected.
        /// </summary>
        private void PopulateTree()
        {
            _settingsParametersTree = new DelimitedNameTree(new CheckableFolderTreeNodeFactory(), _settingsFile.ApplicationDescription);
            _settingsParametersTree.TreeNodePropertyChanged += TreeNodePropertyChanged;

            if (_settingsFile == null)
            {
                return;
            }

            foreach (IParameter parameter in _settingsFile)
            {
                if (parameter.IsHidden == false)
                {
                    _settingsParametersTree.AddNode(parameter.Name, new CheckableParameterTreeNodeFactory(parameter));
                }
            }
        }

        /// <summary>
        /// Any node property change, such as a checkbox toggle, asks WPF to requery commands so the
        /// create command's CanExecute is checked again.
        /// </summary>
        private void TreeNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private IList<IParameter> GetPartialSettings()
        {
            List<IParameter> partialSettings = new List<IParameter>();

            foreach (var child in _settingsParametersTree)
            {
                GetSelectedParameters(child, partialSettings);
            }

            return partialSettings;
        }

        /// <summary>
        /// The recursive call sits inside the first Where predicate, which always returns true, so
        /// every child's subtree is walked as AddRange enumerates the sequence. The second Where
        /// then keeps only checked CheckableParameterTreeNode children and adds their parameters to
        /// the same shared list.
        /// </summary>
        private bool GetSelectedParameters(TreeNode node, List<IParameter> partialSettings)
        {
            partialSettings.AddRange(node.Nodes
                .Where(child => GetSelectedParameters(child, partialSettings))
                .Where(child => child is CheckableParameterTreeNode && ((CheckableParameterTreeNode)child).IsChecked)
                .Select(child => ((CheckableParameterTreeNode)child).Parameter));

            return true;
        }

        private void SignalPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void InitializePartialSettingsFileLoadMessagePropertiesPanel()
        {
            ShowMessageOnLoad = true;
            MessageText = InitialPartialSettingsFileLoadMessage;
            ShowWarningIcon = true;
        }
    }
}
