/*
 * Builds a sealed tool file (.wstool) from a tool document and a chosen set of SID files. The
 * constructor asks the ISidDocumentProvider service for compatible SID documents, keyed by file
 * path. It checks that each specification the tool is associated with has at least one match, then
 * wraps every match in a checkable row. The user picks a target path through
 * FileSelectionRequested and checks rows, and CanCreateFile requires a checked row for every
 * specification present. FileCreationAccepted then confirms any overwrite and runs
 * BuildDeploymentFile, which writes the checked SID paths and their security DLLs into a
 * SealedToolDocument. Errors are shown through IUserInteraction rather than thrown to the caller.
 */
namespace Obtanix.ToolKit
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;
    using System.Windows;
    using Obtanix.DataAccess.Serialization;
    using Obtanix.Sid;
    using Obtanix.ToolKit.Tool;
    using Obtanix.ToolKit.WpfUtility;

    public class ToolDeploymentViewModel : DialogViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// One selectable row per SID file; every display property reads the wrapped document again
        /// on each access.
        /// </summary>
        public class SidFileSelectionViewModel : INotifyPropertyChanged
        {
            private readonly ISidDocument _sidDocument;
            private bool _isChecked;

            public SidFileSelectionViewModel(ISidDocument sidDocument, string path)
            {
                _sidDocument = sidDocument;
                SidPath = path;
            }

            public string Specification
            {
                get { return _sidDocument.Specification; }
            }

            public string SidName
            {
                get { return _sidDocument.Identifier.ToString(); }
            }

            public string Description
            {
                get { return _sidDocument.ApplicationDescription; }
            }

            public string SidPath { get; private set; }

            public bool IsChecked
            {
                get
                {
                    return _isChecked;
                }
                set
                {
                    _isChecked = value;
                    SignalPropertyChanged(() => IsChecked);
                }
            }

            public bool SidSelectionAllowed
            {
                get
                {
                    // Because && binds tighter than ||, a row is selectable when no security DLL
                    // is configured, or when one is configured and the file exists. For example, a
                    // configured but missing DLL gives false.
                    return SecurityDllDefinitionExists == false || SecurityDllDefinitionExists && SecurityDllExists;
                }
            }

            public bool SecurityDllDefinitionExists
            {
                get
                {
                    return _sidDocument.XcpApplicationProtocolConfiguration.ContainsSecurityDllPath;
                }
            }

            public bool SecurityDllExists
            {
                get
                {
                    // Checked against the disk on every read, so the result can change while the
                    // dialog is open.
                    return File.Exists(SecurityDllPath);
                }
            }

            public string SecurityDllName
            {
                get
                {
                    var name = Path.GetFileName(_sidDocument.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath);
                    // For example, a configured "key.dll" that is not on disk shows as "key.dll -
                    // missing".
                    if (!SecurityDllExists)
                    {
                        name += " - missing";
                    }

                    return name;
                }
            }

            public string SecurityDllPath
            {
                get
                {
                    return _sidDocument.XcpApplicationProtocolConfiguration.SeedAndKeyFunctionDllPath;
                }
            }

            //----------------------------------------
            // INotifyPropertyChanged 
            //----------------------------------------
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Passes the lambda naming the property to the Notify helper on the event.
            /// </summary>
            private void SignalPropertyChanged(Expression<Func<object>> property)
            {
                PropertyChanged.Notify(property);
            }
        }


        private readonly ToolDocument _toolDocument;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserInteraction _userInteraction;
        private string _selectedFileName;

        public ToolDeploymentViewModel(Window view, Window owner, ToolDocument toolDocument, IServiceProvider serviceProvider, IUserInteraction userInteraction, Func<int, SerializationBinder> conversionBinder, Func<int, DocumentSerializationContext> getContext)
            : base(view, owner)
        {
            _toolDocument = toolDocument;
            _serviceProvider = serviceProvider;
            _userInteraction = userInteraction;

            // The dictionary key is the SID file path, and each value is the parsed SID document.
            Dictionary<string, ISidDocument> sids = ((ISidDocumentProvider)_serviceProvider.GetService(typeof(ISidDocumentProvider))).GetAllCompatibleSidDocuments(_toolDocument.AssociatedSidSpecifications);
            if (!IsSidForEachSpec(sids))
            {
                userInteraction.DisplayErrorWithStopSign("ToolKit", "Unable to find at least one SID file for each associated specification.\n\nTry changing the SID Files path or associate your tool with a different specification.");
                // Returning here leaves the row list empty and SelectedFileName unset.
                return;
            }

            foreach (var sid in sids)
            {
                SidFileForSealedToolViewModels.Add(new SidFileSelectionViewModel(sid.Value, sid.Key));
            }

            // Replace swaps every ".wtool" occurrence, so "C:\tools\a.wtool" becomes
            // "C:\tools\a.wstool". A name without ".wtool" stays unchanged.
            SelectedFileName = _toolDocument.FileName.Replace(".wtool", ".wstool");
        }

        public ObservableCollection<SidFileSelectionViewModel> SidFileForSealedToolViewModels
        {
            get
            {
                return _sidFileForSealedToolViewModels;
            }
        }

        private ObservableCollection<SidFileSelectionViewModel> _sidFileForSealedToolViewModels = new ObservableCollection<SidFileSelectionViewModel>();
        public string SelectedFileName
        {
            get
            {
                return _selectedFileName;
            }
            set
            {
                _selectedFileName = value;
                SignalPropertyChanged(() => SelectedFileName);
            }
        }

        public List<SidFileSelectionViewModel> SelectedDataItems
        {
            get
            {
                // Builds a new list on every read from the rows checked at that moment.
                return SidFileForSealedToolViewModels.Where(item => item.IsChecked).ToList();
            }
        }

        public void FileSelectionRequested()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.AddExtension = true;
            dialog.CheckPathExists = true;
            // The overwrite question is asked later in FileCreationAccepted, so the dialog does
            // not ask it as well.
            dialog.OverwritePrompt = false;
            dialog.FileName = SelectedFileName;
            dialog.Filter = "Sealed Tool Files (*.wstool) | *.wstool";
            dialog.InitialDirectory = Path.GetDirectoryName(SelectedFileName);
            dialog.Title = "Select sealed tool file";

            var result = dialog.ShowDialog();
            // ShowDialog returns bool?, and only true means the user confirmed. Cancel or null
            // keeps the current name.
            if (result == true)
            {
                SelectedFileName = dialog.FileName;
            }
        }

        public bool FileCreationAccepted()
        {
            // The user is asked only when the target already exists. Answering no returns false
            // before anything is written.
            if (File.Exists(SelectedFileName))
            {
                if (!_userInteraction.AskUserYesNo("ToolKit", string.Format("The file: {0} already exists. Do you want to replace it?", Path.GetFileName(SelectedFileName))))
                {
                    return false;
                }
            }

            try
            {
                BuildDeploymentFile();
                return true;
            }
            catch (Exception e)
            {
                // Any exception while building the file is reduced to its message in a stop-sign
                // dialog, and false is returned.
                _userInteraction.DisplayErrorWithStopSign("ToolKit", "Error creating sealed tool file.\n\n" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Groups rows by Specification and returns true only if every group has at least one
        /// checked row. For example, spec A with one of two rows checked and spec B with its only
        /// row unchecked gives 1 of 2 groups, so the result is false. With no rows, 0 equals 0 and
        /// the result is true.
        /// </summary>
        public bool CanCreateFile()
        {
            var dict = new Dictionary<string, List<SidFileSelectionViewModel>>();
            foreach (SidFileSelectionViewModel sidFileForSealedToolVM in SidFileForSealedToolViewModels)
            {
                if (!dict.ContainsKey(sidFileForSealedToolVM.Specification))
                {
                    dict.Add(sidFileForSealedToolVM.Specification, new List<SidFileSelectionViewModel>());
                }
                dict[sidFileForSealedToolVM.Specification].Add(sidFileForSealedToolVM);
            }
            return dict.Where(keyValuePair => keyValuePair.Value.Where(sidFileForSealedToolVM => sidFileForSealedToolVM.IsChecked).Count() > 0).Count() == dict.Count();
        }

        private bool IsSidForEachSpec(Dictionary<string, ISidDocument> sids)
        {
            // Collects the distinct specifications among the SID documents that were found.
            List<string> specifications = new List<string>();
            foreach (ISidDocument sid in sids.Values)
            {
                if (!specifications.Contains(sid.Specification))
                {
                    specifications.Add(sid.Specification);
                }
            }
            return IsValidSpecifications(specifications);
        }

        private bool IsValidSpecifications(List<string> compatibleSidSpecs)
        {
            // Every required specification must exactly equal (case-sensitive string Equals) one
            // found specification. The first missing one is traced and ends the check with false.
            // An empty requirement list returns true.
            foreach (string toolSpecRequired in _toolDocument.AssociatedSidSpecifications)
            {
                bool found = false;
                foreach (string sidSpec in compatibleSidSpecs)
                {
                    if (sidSpec.Equals(toolSpecRequired))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    System.Diagnostics.Trace.WriteLine("Tool Deployment: Unable to locate a sid implementing specification " + toolSpecRequired);
                    return false;
                }
            }
            return true;
        }

        private void BuildDeploymentFile()
        {
            // FileMode.Create creates the file or truncates an existing one. The stream is handed
            // to the SealedToolDocument, which is disposed after saving.
            var fileStream = new FileStream(SelectedFileName, FileMode.Create, FileAccess.Write);
            var sealedTool = new SealedToolDocument(fileStream, _toolDocument);

            foreach (var sidSelection in SelectedDataItems)
            {
                sealedTool.AddSidFileName(sidSelection.SidPath);
                // A security DLL is added only for SIDs that define one, and its path is taken
                // from the SID's XCP configuration.
                if (sidSelection.SecurityDllDefinitionExists)
                {
                    sealedTool.AddSecurityDll(sidSelection.SecurityDllPath);
                }
            }
            sealedTool.Save();

            sealedTool.Dispose();
        }

        //----------------------------------------
        // INotifyPropertyChanged 
        //----------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged(Expression<Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }
    }
}
