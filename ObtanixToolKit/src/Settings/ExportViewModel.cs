/*
 * Backs the export dialog and decides which settings editor window opens for a settings file.
 * ExportViewModel holds the target file name, which defaults to an .htm file in the settings
 * directory, and swaps a sample layout when the export format changes; it raises PropertyChanged
 * for bound views. SettingsEditorFactory turns a settings file and an optional tool document into
 * a window. With no document it opens the generic editor; otherwise SelectSettingsView picks an
 * IEditorFactory, asking the user through a selection dialog when there is not exactly one match.
 * Designed and offline editors are built here too, each getting its view model from a delegate
 * supplied to the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Obtanix.Settings;
using Obtanix.ToolKit.Tool;

namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Dialog view model for exporting settings; SettingsExporter reads ExportFileName and
    /// SelectedExportFormat after the dialog closes.
    /// </summary>
    internal class ExportViewModel : WpfUtility.DialogViewModel, INotifyPropertyChanged
    {
        // Static Private Fields
        private const string FormatHeaderString = "Report Title\n\nDate: MM/DD/YYYY HH:MM:SS XX\nApplication: XXXXXXXXX\nSID File Name: XXXXXXXXX";
        /// <summary>
        /// Sample body for the hierarchical format, with each nested row indented further;
        /// SelectedExportFormat swaps FormatBody between this and TabularFormatBody.
        /// </summary>
        private const string HierarchicalFormatBody = "XXXXXXXXX\n         XXXXXXXXX\n                  XXXXXXXXX\nXXXXXXXXX\n         XXXXXXXXX\n                   XXXXXXXXX";

        /// <summary>
        /// Format for the default export path: {0} is the settings directory and {1} is the
        /// settings file name without extension, so directory Settings and file path X\Pump.xml
        /// give Settings\Pump.htm.
        /// </summary>
        private const string InitialDirectory = @"{0}\{1}.htm";
        /// <summary>
        /// Sample body for the tabular format: seven rows of four columns.
        /// </summary>
        private const string TabularFormatBody = "XXXXXXXXX XXXXXXXXX XXXXX XXXXX\nXXXXXXXXX XXXXXXXXX XXXXX XXXXX\nXXXXXXXXX XXXXXXXXX XXXXX XXXXX\nXXXXXXXXX XXXXXXXXX XXXXX XXXXX\nXXXXXXXXX XXXXXXXXX XXXXX XXXXX\nXXXXXXXXX XXXXXXXXX XXXXX XXXXX\nXXXXXXXXX XXXXXXXXX XXXXX XXXXX\n";
        // Fields
        private ExportFormat _exportFormat;
        /// <summary>
        /// Holds the hierarchical sample until SelectedExportFormat is first set.
        /// </summary>
        private string _formatBody = HierarchicalFormatBody;
        private string _exportFileName;

        // Constructors
        public ExportViewModel(System.Windows.Window view, System.Windows.Window owner, SettingsFile settingsFile) : base(view, owner)
        {
            ExportFileName = String.Format(InitialDirectory, ApplicationProperties.Singleton.SettingsFileDirectory,
                                           Path.GetFileNameWithoutExtension(settingsFile.FilePath));
        }

        // Public Events
        public event PropertyChangedEventHandler PropertyChanged;

        // Public Properties

        public string FormatHeader
        {
            get { return FormatHeaderString; }
        }

        public string FormatBody
        {
            get { return _formatBody; }
            // Private, so the body changes only through SelectedExportFormat, and each change
            // notifies any subscriber.
            private set
            {
                _formatBody = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("FormatBody"));
                }
            }
        }

        public string ExportFileName
        {
            get { return _exportFileName; }
            // Private, so the name is set only by the constructor and by BrowseForExportFileName.
            private set
            {
                _exportFileName = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ExportFileName"));
                }
            }
        }

        public ExportFormat SelectedExportFormat
        {
            get { return _exportFormat; }
            set
            {
                _exportFormat = value;
                // Any format other than Hierarchical shows the tabular sample, which matches
                // SettingsExporter building the tabular formatter for every non-hierarchical
                // value. Assigning through the FormatBody setter raises its own notification
                // before the one for the format.
                FormatBody = (_exportFormat == ExportFormat.Hierarchical) ? HierarchicalFormatBody : TabularFormatBody;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ExportFormat"));
                }
            }
        }

        /// <summary>
        /// Opens a save dialog preset to the current name. ShowDialog returns a nullable bool, so
        /// only an explicit true replaces ExportFileName; cancelling or closing the dialog leaves
        /// the name unchanged.
        /// </summary>
        public void BrowseForExportFileName()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.FileName = ExportFileName;
            if (dialog.ShowDialog() == true)
            {
                ExportFileName = dialog.FileName;
            }
        }

        public void Export()
        {
        }
    }

    /// <summary>
    /// Builds and opens settings editor windows. The window and view-model builders arrive as
    /// delegates, so this class decides which editor to open and the order in which it is created,
    /// registered, positioned and shown.
    /// </summary>
    public class SettingsEditorFactory
    {
        // Private Fields
        private readonly WindowsManagerService _windowsManagerService;
        private readonly IServiceProvider _serviceProvider;
        private readonly PresentationFactory _presentationFactory;
        /// <summary>
        /// Builds the view model for a designed editor view. It returns nothing, so whatever it
        /// creates is reachable only through the view.
        /// </summary>
        private readonly Action<DesignedSettingsEditorView, SettingsView, SettingsFile, SettingsEditorTitleFactory> _buildDesignedSettingsEditorViewModel;
        /// <summary>
        /// Builds the offline editor's view model; the factory calls Show or ShowDialog on the
        /// returned view model, not on the window.
        /// </summary>
        private readonly Func<OfflineSettingsEditorView, IUserInteraction, OfflineEditorButtonDescriptor, DataAccess.IParameterDocument, OfflineSettingsEditorViewModel> _buildOfflineSettingsEditorViewModel;
        private readonly Window _defaultOwner;
        /// <summary>
        /// Builds the generic editor window for a settings file; BuildAndOpenGenericSettingsEditor
        /// shows whatever window this returns.
        /// </summary>
        private readonly Func<SettingsFile, SettingsEditorTitleFactory, Window> _buildGenericSettingsEditor;
        private readonly System.ComponentModel.ISynchronizeInvoke _synchronizingObject;

        // Constructors
        public SettingsEditorFactory(IServiceProvider serviceProvider, PresentationFactory presentationFactory, Window defaultOwner,
            Action<DesignedSettingsEditorView, SettingsView, SettingsFile, SettingsEditorTitleFactory> buildDesignedSettingsEditorViewModel,
            Func<OfflineSettingsEditorView, IUserInteraction, OfflineEditorButtonDescriptor, DataAccess.IParameterDocument, OfflineSettingsEditorViewModel> buildOfflineSettingsEditorViewModel, 
            Func<SettingsFile, SettingsEditorTitleFactory, Window> buildGenericSettingsEditor, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            _serviceProvider = serviceProvider;
            _presentationFactory = presentationFactory;
            _defaultOwner = defaultOwner;
            _buildDesignedSettingsEditorViewModel = buildDesignedSettingsEditorViewModel;
            _buildOfflineSettingsEditorViewModel = buildOfflineSettingsEditorViewModel;
            _buildGenericSettingsEditor = buildGenericSettingsEditor;
            // Resolved once here. The cast throws InvalidCastException if the provider returns
            // another type, and a null result leaves the field null for the later AddWindow calls.
            _windowsManagerService = (WindowsManagerService) _serviceProvider.GetService(typeof (WindowsManagerService));
            _synchronizingObject = synchronizingObject;
        }

        // Public Methods
        public DesignedSettingsEditorView BuildAndOpenInDesignMode(SettingsView settingsView, SettingsEditorTitleFactory titleFactory)
        {
            // Design mode passes a null settings file to the view-model builder, while run mode
            // passes the file being edited.
            return BuildDesignedSettingsEditor(view => _buildDesignedSettingsEditorViewModel(view, settingsView, null, titleFactory));
        }

        public DesignedSettingsEditorView BuildAndOpenInRunMode(SettingsFile settingsFile, SettingsView settingsView, SettingsEditorTitleFactory titleFactory)
        {
            return BuildDesignedSettingsEditor(view => _buildDesignedSettingsEditorViewModel(view, settingsView, settingsFile, titleFactory));
        }

        // Private Methods
        private DesignedSettingsEditorView BuildDesignedSettingsEditor(Action<DesignedSettingsEditorView> createViewModel)
        {
            // The view is registered with the window manager first and the view model is built
            // around it next. Only then is the window shown and activated, so it appears with its
            // view model already in place and comes to the front.
            DesignedSettingsEditorView designedSettingsEditorView = BuildDesignedEditor();
            createViewModel(designedSettingsEditorView);

            designedSettingsEditorView.Show();
            designedSettingsEditorView.Activate();

            return designedSettingsEditorView;
        }

        /// <summary>
        /// Uses the default owner and a title derived from the partial file; the result is null if
        /// the user cancels editor selection.
        /// </summary>
        public object BuildSettingsEditorFromPartial(SettingsFile partialSettingsFile, ToolDocument toolDocument)
        {
            return BuildSettingsEditor(_defaultOwner, partialSettingsFile, toolDocument, SettingsEditorTitleFactory.CreatedFromPartial(partialSettingsFile));
        }

        public Window BuildSettingsEditor(Window owner, SettingsFile settingsFile, ToolDocument toolDocument, SettingsEditorTitleFactory titleFactory)
        {
            // Without a tool document there are no settings views to choose from, so the generic
            // editor opens directly.
            if (toolDocument == null)
                return BuildAndOpenGenericSettingsEditor(settingsFile, titleFactory);

            // This may return null, because cancelling the selection dialog yields
            // NullEditorFactory.
            return SelectSettingsView(owner, settingsFile, toolDocument).Build(settingsFile, titleFactory);
        }

        /// <summary>
        /// Design-time offline editor: it is registered with the window manager, given no parameter
        /// document, positioned, and shown modeless, so this method returns at once.
        /// </summary>
        public OfflineSettingsEditorView BuildOfflineSettingsEditorForDesigning(OfflineEditorButtonDescriptor descriptor)
        {
            IUserInteraction userInteraction = (IUserInteraction)_serviceProvider.GetService(typeof(IUserInteraction));

            OfflineSettingsEditorView offlineSettingsEditorView = new OfflineSettingsEditorView();
            _windowsManagerService.AddWindow(offlineSettingsEditorView);

            OfflineSettingsEditorViewModel offlineSettingsEditorViewModel =
                _buildOfflineSettingsEditorViewModel(offlineSettingsEditorView, userInteraction, descriptor, null);

            WindowPositioner.Singleton.SetWindowPosition(offlineSettingsEditorView, ApplicationProperties.DesignedSettingsWindowPosition);

            offlineSettingsEditorViewModel.Show();
            return offlineSettingsEditorView;
        }

        /// <summary>
        /// Unlike the design-time variant, this window is not registered with the window manager
        /// and is shown modally, so the method returns only after the dialog closes.
        /// </summary>
        public OfflineSettingsEditorView BuildOfflineSettingsEditor(OfflineEditorButtonDescriptor descriptor, DataAccess.IParameterDocument parameterDocument)
        {
            IUserInteraction userInteraction = (IUserInteraction)_serviceProvider.GetService(typeof(IUserInteraction));

            OfflineSettingsEditorView offlineSettingsEditorView = new OfflineSettingsEditorView();

            OfflineSettingsEditorViewModel offlineSettingsEditorViewModel =
                _buildOfflineSettingsEditorViewModel(offlineSettingsEditorView, userInteraction, descriptor, parameterDocument);

            WindowPositioner.Singleton.SetWindowPosition(offlineSettingsEditorView, ApplicationProperties.DesignedSettingsWindowPosition); 

            offlineSettingsEditorViewModel.ShowDialog();
            return offlineSettingsEditorView;
        }

        /// <summary>
        /// Shown modeless, so the returned window is still open when the caller receives it.
        /// </summary>
        private Window BuildAndOpenGenericSettingsEditor(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
        {
            Window window = _buildGenericSettingsEditor(settingsFile, titleFactory);
            window.Show();
            return window;
        }

        private DesignedSettingsEditorView BuildDesignedEditor()
        {
            DesignedSettingsEditorView designedSettingsEditorView = new DesignedSettingsEditorView();

            _windowsManagerService.AddWindow(designedSettingsEditorView);

            return designedSettingsEditorView;
        }

        /// <summary>
        /// Chooses an editor factory. With no settings views it returns the generic factory.
        /// Exactly one view whose specification matches the file gives a designed factory with no
        /// dialog. Several matches open the selection dialog over those matches. If views exist but
        /// none match, the dialog lists all views and is also given the settings file. Cancelling
        /// returns NullEditorFactory.
        /// </summary>
        private IEditorFactory SelectSettingsView(Window owner, SettingsFile settingsFile, ToolDocument toolDocument)
        {
            //If no settingsView is present in the XML, show the GenericSettingsView
            if (toolDocument.SettingsViews.Count == 0)
            {
                return new GenericSettingsEditorFactory(BuildAndOpenGenericSettingsEditor);
            }


            // Where is lazy, so each Count() and First() below runs the filter over SettingsViews
            // again.
            IEnumerable<SettingsView> compatibleSettingsViews = FindCompatibleSettingsViews(settingsFile, toolDocument);

            if (compatibleSettingsViews.Count() == 1)
            {
                return new DesignedSettingsEditorFactory(compatibleSettingsViews.First<SettingsView>(), BuildAndOpenInRunMode);
            }

            // The four-argument constructor, used only when no view matches, also receives the
            // settings file.
            EditorSelectionViewModel viewModel = (compatibleSettingsViews.Count() > 1 ? 
                new EditorSelectionViewModel(new EditorSelectionView(), owner, BuildSettingsViewDelegates(settingsFile, toolDocument, compatibleSettingsViews)) : 
                new EditorSelectionViewModel(new EditorSelectionView(), owner, BuildSettingsViewDelegates(settingsFile, toolDocument, toolDocument.SettingsViews), settingsFile));

            // If Approved is false, for example when the dialog is cancelled, the result is a
            // factory whose Build returns null.
            if (!viewModel.ShowDialog().Approved)
            {
                return new NullEditorFactory();
            }

            return viewModel.SelectedEditorFactory;
        }

        private IEnumerable<SettingsView> FindCompatibleSettingsViews(SettingsFile settingsFile, ToolDocument toolDocument)
        {
            // A view is compatible when its Specification's Equals accepts the file's
            // SidSpecification.
            return toolDocument.SettingsViews.Where(settingsView => settingsView.Specification.Equals(settingsFile.SidSpecification));
        }

        private IEnumerable<IEditorFactory> BuildSettingsViewDelegates(SettingsFile settingsFile, ToolDocument toolDocument, IEnumerable<SettingsView> settingsViews)
        {
            IEditorFactory[] genericSettingsEditor = new[]{new GenericSettingsEditorFactory(BuildAndOpenGenericSettingsEditor)};
            var designedSettingsEditors = settingsViews.Select(
                    view => new DesignedSettingsEditorFactory(view, BuildAndOpenInRunMode));


            // When the file demands strict specification compatibility, only designed editors are
            // offered. Otherwise the generic editor is listed first, ahead of the designed ones.
            return settingsFile.StrictSpecificationCompatibility ? designedSettingsEditors : 
                genericSettingsEditor.Concat(designedSettingsEditors);
        }

        /// <summary>
        /// Represents a cancelled selection: Build returns null, and BuildSettingsEditor passes
        /// that null back to its caller.
        /// </summary>
        public class NullEditorFactory : IEditorFactory
        {
            #region IEditorFactory Members

            public Window Build(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
            {
                return null;
            }

            #endregion
        }

        public class DesignedSettingsEditorFactory : IEditorFactory
        {
            // Private Fields
            private readonly SettingsView _settingsView;
            /// <summary>
            /// Stored with the wider Window return type; delegate return-type covariance lets the
            /// constructor's DesignedSettingsEditorView-returning delegate be assigned here.
            /// </summary>
            private readonly Func<SettingsFile, SettingsView, SettingsEditorTitleFactory, Window> _buildFunction;

            // Construction
            public DesignedSettingsEditorFactory(SettingsView settingsView, Func<SettingsFile, SettingsView, SettingsEditorTitleFactory, DesignedSettingsEditorView> buildFunction)
            {
                _settingsView = settingsView;
                _buildFunction = buildFunction;
            }

            // Public Methods
            public Window Build(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
            {
                // Combines the view chosen at construction with the file and title supplied at
                // build time.
                return _buildFunction(settingsFile, _settingsView, titleFactory);
            }

            public override string ToString()
            {
                return _settingsView.ToString();
            }
        }

        public class GenericSettingsEditorFactory : IEditorFactory
        {
            // Private Fields
            private readonly Func<SettingsFile, SettingsEditorTitleFactory, Window> _buildFunction;

            // Construction
            public GenericSettingsEditorFactory(Func<SettingsFile, SettingsEditorTitleFactory, Window> buildFunction)
            {
                _buildFunction = buildFunction;
            }

            // Public Methods
            public Window Build(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory)
            {
                return _buildFunction(settingsFile, titleFactory);
            }

            public override string ToString()
            {
                // Fixed label that tells the generic choice apart from designed choices, which
                // take their text from their settings view.
                return "Generic Editor";
            }
        }

        /// <summary>
        /// Common shape for the editor choices: Build opens and returns a window or, for
        /// NullEditorFactory, returns null.
        /// </summary>
        public interface IEditorFactory
        {
            // Public Methods
            Window Build(SettingsFile settingsFile, SettingsEditorTitleFactory titleFactory);
        }
    }
}
