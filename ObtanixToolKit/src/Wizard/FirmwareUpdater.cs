/*
 * Runs a wizard that loads an application file onto a device, with optional saving, conversion and
 * reloading of its settings. The constructor builds reusable view and model pairs, hooks the
 * wizard's Next and Cancel buttons, and opens with a safety warning. Each step records
 * currentState and stores in nextAction what the next Next click should do. Once a file is chosen,
 * a single FirmwareUpdateProcedure drives the load: it raises events that this class answers by
 * switching panels, then resumes it through its Continue methods. Success or failure ends on a
 * Close button that runs Dispose, and a cancel before any procedure exists disposes at once.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Can;
using Obtanix.DataAccess.Security;
using Obtanix.DataAccess.Update;
using Obtanix.Settings;
using Obtanix.Sid;
using Obtanix.ToolKit.SidSelection;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// Dispose also disposes the wizard UI handed to the constructor, so from construction on this
    /// object owns its lifetime.
    /// </summary>
    public class FirmwareUpdater : IDisposable
    {
        #region Strings
        /// <summary>
        /// Shown by DisplayWarning as the first panel; pressing Next acknowledges it and moves on
        /// to file selection.
        /// </summary>
        const string WarningMessage =
            "The device will be I/O locked while the application is loaded.  Verify that " +
            "the device and what it is controlling are in a safe state before proceeding.\n\n" +
            "Failure to do so may result in personal injury or damage to equipment.";

        /// <summary>
        /// Shown when the procedure raises UpdateCompatibilityMismatch; Next resumes the load,
        /// while Cancel goes through CancelButtonClick to the procedure.
        /// </summary>
        const string ProductIdMismatchMessage =
            "The product identifier of the script file and the product identifier of the " +
            "device do not match.  The application you are loading may not be compatible " +
            "with the device.\n\n" +
            "To continue anyway press Next.  Otherwise, press Cancel";

        #endregion

        /// <summary>
        /// Each model is wrapped once in its ElementHost and reused for every panel switch, so
        /// values on a model outlive the step that set them; PreserveSettings, for instance, is
        /// read again when building the network and device selectors.
        /// </summary>
        readonly MessageViewModel messageViewModel;
        readonly ElementHost messageViewWpfElementHost;
        readonly FileSelectionViewModel fileSelectionViewModel;
        readonly ElementHost fileSelectionViewWpfElementHost;
        readonly ProgressViewModel progressViewModel;
        readonly ElementHost progressViewWpfElementHost;
        readonly PreserveSettingsViewModel preserveSettingsViewModel;
        readonly ElementHost preserveSettingsViewWpfElementHost;
        /// <summary>
        /// Created only when no SID document is found locally or on the device, and read back in
        /// SidSelectionPanelSidSelected.
        /// </summary>
        SidNotFoundViewModel sidNotFoundViewModel;

        FirmwareUpdateProcedure firmwareUpdateProcedure;
        SettingsSelector groupSelector;
        IWizardUI wizardUI;
        DeviceSelector deviceSelector;
        ConvertSettings convertSettings;
        NetworkSelector networkSelector;
        PreconnectionSecurityLogin preconnectionSecurityLogin;
        /// <summary>
        /// Stays true for the three-argument constructor; the four-argument one sets it false when
        /// a network is passed, which makes GetNetwork skip network selection and use
        /// originalNetwork.
        /// </summary>
        readonly bool createdNetwork = true;
        INetwork originalNetwork;
        readonly ISynchronizeInvoke synchronizer;
        readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Runs on each Next click; while it is null, Next does nothing, which is how the steps
        /// block input while the procedure is busy.
        /// </summary>
        Action nextAction;
        LoadSettings loadSettings;
        /// <summary>
        /// Compared by VerifyCurrentStateIs and RequestForSidDocument to tell which step a callback
        /// belongs to.
        /// </summary>
        State currentState;
        /// <summary>
        /// Kept from GettingProductInformation because SaveSettingsStarted replaces the progress
        /// maximum with a settings count, and FirmwareLoadingStarted must restore the byte range.
        /// </summary>
        long totalBytes;
        /// <summary>
        /// Holds the converted settings after their new path is assigned, so SettingsFileSaved can
        /// hand the same object back to the procedure.
        /// </summary>
        SettingsFile settingsFile;
        SecurityLogin securityLogin;
        /// <summary>
        /// Set in NetworkSelectionFinished and used by GetNetworkAndSession when no network was
        /// passed in.
        /// </summary>
        INetwork selectedNetwork;

        /// <summary>
        /// wizardUI is assigned before InitializeWizardUI subscribes to it, and DisplayWarning
        /// comes last so the first panel appears with its Next handler already set.
        /// </summary>
        public FirmwareUpdater(IWizardUI wizardUI, ISynchronizeInvoke synchronizer, IServiceProvider serviceProvider)
        {
            messageViewModel = new MessageViewModel();
            messageViewWpfElementHost = new ElementHost(new MessageView(), messageViewModel);

            fileSelectionViewModel = new FileSelectionViewModel();
            fileSelectionViewWpfElementHost = new ElementHost(new FileSelectionView(), fileSelectionViewModel);

            progressViewModel = new ProgressViewModel();
            progressViewWpfElementHost = new ElementHost(new ProgressView(), progressViewModel);

            preserveSettingsViewModel = new PreserveSettingsViewModel();
            preserveSettingsViewWpfElementHost = new ElementHost(new PreserveSettingsView(), preserveSettingsViewModel);

            this.wizardUI = wizardUI;
            this.synchronizer = synchronizer;
            this.serviceProvider = serviceProvider;
            InitializeWizardUI();
            DisplayWarning();
        }

        /// <summary>
        /// The chained constructor runs first, so the warning is on screen before originalNetwork
        /// is set; that is harmless because the network is only read when the procedure asks for
        /// it.
        /// </summary>
        public FirmwareUpdater(        
            IWizardUI wizardUI,
            INetwork network,
            ISynchronizeInvoke synchronizer,
            IServiceProvider serviceProvider)
            : this(wizardUI, synchronizer, serviceProvider)
        {
            originalNetwork = network;
            // For example, passing null leaves createdNetwork true and the user chooses a network
            // through NetworkSelector.
            createdNetwork = (originalNetwork == null);
        }

        /// <summary>
        /// Each helper is disposed and then nulled, so a later call skips the ones already
        /// released.
        /// </summary>
        public void Dispose()
        {
            if (firmwareUpdateProcedure != null)
            {
                firmwareUpdateProcedure.Dispose();
                firmwareUpdateProcedure = null;
            }

            if (deviceSelector != null)
            {
                deviceSelector.Dispose();
                deviceSelector = null;
            }

            if(loadSettings != null)
            {
                loadSettings.Dispose();
                loadSettings = null;
            }

            if (convertSettings != null)
            {
                convertSettings.Dispose();
                convertSettings = null;
            }

            if (securityLogin != null)
            {
                securityLogin.Dispose();
                securityLogin = null;
            }

            // Unhooking before disposing the wizard stops further button clicks from calling into
            // this object.
            wizardUI.NextButtonClicked -= NextButtonClick;
            wizardUI.CancelButtonClicked -= CancelButtonClick;
            wizardUI.Dispose();

            settingsFile = null;
        }

        void InitializeWizardUI()
        {
            wizardUI.NextButtonClicked += NextButtonClick;
            wizardUI.CancelButtonClicked += CancelButtonClick;
        }

        /// <summary>
        /// Dispatches to whichever step last set nextAction.
        /// </summary>
        void NextButtonClick(object sender, EventArgs e)
        {
            if (nextAction != null)
            {
                nextAction();
            }
        }

        /// <summary>
        /// Once a procedure exists, cancelling goes through it so it can stop its own work; before
        /// a file is chosen nothing is running and the wizard is simply disposed.
        /// </summary>
        void CancelButtonClick(object sender, EventArgs e)
        {
            if (firmwareUpdateProcedure != null)
            {
                firmwareUpdateProcedure.UserCancelled();
            }
            else
            {
                LoadCancelled();
            }
        }

        /// <summary>
        /// Passes straight through to the file selection model; it takes effect if set before the
        /// file panel is shown.
        /// </summary>
        public string InitialDirectory
        {
            get
            {
                return fileSelectionViewModel.InitialDirectory;
            }

            set
            {
                fileSelectionViewModel.InitialDirectory = value;
            }
        }

        /// <summary>
        /// First step: Next is enabled right away because the warning only needs acknowledging.
        /// </summary>
        void DisplayWarning()
        {
            currentState = State.WaitForWarningResponse;
            wizardUI.NextButtonEnabled = true;
            nextAction = PromptForApplicationFile;
            messageViewModel.MessageImage = SystemIcons.Warning;
            messageViewModel.MessageText = WarningMessage;
            wizardUI.SwitchPanel(messageViewWpfElementHost, "Loading Application", "Please acknowledge the following safety warning.");
        }

        /// <summary>
        /// Next stays disabled until the file model raises FileNameChanged; this handler is removed
        /// again in ApplicationFileNameSelected.
        /// </summary>
        void PromptForApplicationFile()
        {
            currentState = State.WaitForFileSelectResponse;
            wizardUI.NextButtonEnabled = false;
            nextAction = ApplicationFileNameSelected;
            fileSelectionViewModel.FileNameChanged += FileSelectionPanelFileNameChanged;
            fileSelectionViewModel.FileFilter = "Application Files (*.wapp, *.scp, *.wupdt)|*.wapp;*.scp;*.wupdt";
            // Pre-fills the name saved by ApplicationFileNameSelected on an earlier run.
            fileSelectionViewModel.FileName = ApplicationProperties.Singleton.LastUsedAppFile;
            wizardUI.SwitchPanel(fileSelectionViewWpfElementHost, "Application File Selection", "Select the application file to load.");
        }

        void FileSelectionPanelFileNameChanged()
        {
            wizardUI.NextButtonEnabled = true;
        }

        /// <summary>
        /// Runs from the file panel's Next and again after FirmwareFileInvalid or
        /// FirmwareFileIncompatible re-arm it.
        /// </summary>
        void ApplicationFileNameSelected()
        {
            wizardUI.NextButtonEnabled = false;
            VerifyCurrentStateIs(State.WaitForFileSelectResponse);
            fileSelectionViewModel.FileNameChanged -= FileSelectionPanelFileNameChanged;
            if (fileSelectionViewModel.UseAsDefaultDirectory)
            {
                // For example, a selected file C:\apps\x.wapp stores C:\apps as the default
                // directory.
                ApplicationProperties.Singleton.ApplicationFileDirectory = Path.GetDirectoryName(fileSelectionViewModel.FileName);
            }
            ApplicationProperties.Singleton.LastUsedAppFile = fileSelectionViewModel.FileName;

            // Clearing nextAction keeps extra Next clicks from re-entering while the procedure
            // runs.
            nextAction = null;
            StartLoadProcedure();
        }

        /// <summary>
        /// The procedure is built and subscribed only on the first call; a retry after a rejected
        /// file reuses that instance and calls Start again with the newly selected name, so
        /// handlers are never attached twice.
        /// </summary>
        void StartLoadProcedure()
        {
            if (firmwareUpdateProcedure == null)
            {
                // The constructor delegates report success, failure and cancellation, and let the
                // procedure ask whether a settings load is currently resetting the device.
                firmwareUpdateProcedure = new FirmwareUpdateProcedure(
                    LoadFinished,
                    LoadFailed,
                    LoadCancelled,
                    IsResettingDuringSettingLoad,
                    synchronizer);

                firmwareUpdateProcedure.ClearCachedDeviceNetworkId += ClearCachedDeviceNetworkId;
                firmwareUpdateProcedure.FirmwareFileInvalid += FirmwareFileInvalid;
                firmwareUpdateProcedure.FirmwareFileIncompatible += FirmwareFileIncompatible;
                firmwareUpdateProcedure.RequestForNetwork += GetNetwork;
                firmwareUpdateProcedure.RequestForSession += GetSession;
                firmwareUpdateProcedure.RequestForNetworkAndSession += GetNetworkAndSession;
                firmwareUpdateProcedure.GettingProductInformation += GettingProductInformation;
                firmwareUpdateProcedure.UpdateCompatibilityMismatch += ProductIdMismatch;
                firmwareUpdateProcedure.RequestForSettingsPreserve += PromptForPreserve;
                firmwareUpdateProcedure.ReadyForSettingsGroups += PromptForSettingsGroups;
                firmwareUpdateProcedure.SaveSettingsStarted += SaveSettingsStarted;
                firmwareUpdateProcedure.SettingRead += SettingRead;
                firmwareUpdateProcedure.RequestToConvertSettings += RequestToConvertSettings;
                firmwareUpdateProcedure.FirmwareLoadingStarted += FirmwareLoadingStarted;
                firmwareUpdateProcedure.FirmwareLoadingStateChange += FirmwareLoadingStateChange;
                firmwareUpdateProcedure.CredentialsRequested += CredentialsRequested;
                firmwareUpdateProcedure.RequestForProgrammingLogin += RequestForProgrammingLogin;
                firmwareUpdateProcedure.FirmwareWrite += FirmwareWrite;
                firmwareUpdateProcedure.RequestForSidDocument += RequestForSidDocument;
                firmwareUpdateProcedure.RequestForSecurityLogin += RequestForSecurityLogin;
                firmwareUpdateProcedure.RequestToLoadSettings += RequestToLoadSettings;
                
            }

            firmwareUpdateProcedure.Start(fileSelectionViewModel.FileName);
        }
        void LoadFinished()
        {
            NotifyUserExit("Application loaded successfully.", true);
        }

        void LoadFailed(string failure)
        {
            NotifyUserExit(failure, false);
        }

        void LoadCancelled()
        {
            Dispose();
        }

        /// <summary>
        /// Releases any settings load at once, hides Cancel, and turns Next into a Close button
        /// whose nextAction is Dispose.
        /// </summary>
        void NotifyUserExit(string message, bool successful)
        {
            currentState = State.WaitForUserFinishResponse;
            nextAction = Dispose;
            if (loadSettings != null)
            {
                loadSettings.Dispose();
                loadSettings = null;
            }
            wizardUI.CancelButtonVisible = false;
            wizardUI.NextButtonText = "&Close";
            wizardUI.NextButtonEnabled = true;
            messageViewModel.MessageText = message;
            messageViewModel.MessageImage = (successful)? SystemIcons.Information : SystemIcons.Warning;
            wizardUI.SwitchPanel(messageViewWpfElementHost, successful ? "Finished" : "Failed", string.Empty);
        }

        /// <summary>
        /// Does nothing until a DeviceSelector has been created.
        /// </summary>
        void ClearCachedDeviceNetworkId()
        {
            if (firmwareUpdateProcedure != null && deviceSelector != null)
            {
                deviceSelector.ClearPreviouslyUsedDeviceNetworkId();
            }
        }

        /// <summary>
        /// Does not switch panels; it puts the error on the file model and re-arms Next so the
        /// following click restarts the same procedure with whatever file is then selected.
        /// </summary>
        void FirmwareFileInvalid()
        {
            wizardUI.ShowReadyState();
            nextAction = ApplicationFileNameSelected;
            fileSelectionViewModel.ErrorMessage = "The file selected is not a valid application file.  Choose another file and try again.";
            wizardUI.NextButtonEnabled = true;
            wizardUI.CancelButtonEnabled = true;
        }

        void FirmwareFileIncompatible()
        {
            wizardUI.ShowReadyState();
            // Like FirmwareFileInvalid, this handler sets nextAction again, because it can fire
            // after ApplicationFileNameSelected has already cleared it.
            nextAction = ApplicationFileNameSelected;
            fileSelectionViewModel.ErrorMessage = "The file selected is not compatible with this device.  Choose another file and try again.";
            wizardUI.NextButtonEnabled = true;
            wizardUI.CancelButtonEnabled = true;
        }

        /// <summary>
        /// The user's choice stays in preserveSettingsViewModel and is read by PreserveSelected and
        /// the selectors.
        /// </summary>
        void PromptForPreserve()
        {
            currentState = State.WaitForPreserveResponse;
            wizardUI.NextButtonEnabled = true;
            nextAction = PreserveSelected;
            wizardUI.SwitchPanel(preserveSettingsViewWpfElementHost, "Restore Settings", "What do you want to do?");
        }

        void PreserveSelected()
        {
            // Throws if this Next click arrives after the state has moved past the preserve
            // prompt.
            VerifyCurrentStateIs(State.WaitForPreserveResponse);
            nextAction = null;
            wizardUI.NextButtonEnabled = false;

            if(preserveSettingsViewModel.PreserveSettings)
            {
                firmwareUpdateProcedure.ContinueLoadWithSettingsPreserve();
            }
            else
            {
                firmwareUpdateProcedure.ContinueLoadWithoutSettingsPreserve();
            }
        }

        /// <summary>
        /// With a network supplied from outside, network selection is skipped and device selection
        /// starts directly, which also sets the WaitForDeviceSelectResponse state that
        /// DeviceSelectionFinished checks.
        /// </summary>
        void GetNetwork()
        {
            currentState = State.WaitForNetworkSelectResponse;
            wizardUI.NextButtonEnabled = false;
            
            if(!createdNetwork)
            {
                GetNetworkAndSession();
            }
            else
            {
                // The selector reports back through NetworkSelectionFinished, or aborts through
                // the procedure's Cancel.
                networkSelector = new NetworkSelector(null, true, wizardUI,
                                                      preserveSettingsViewModel.PreserveSettings,
                                                      serviceProvider,
                                                      NetworkSelectionFinished,
                                                      firmwareUpdateProcedure.Cancel,
                                                      synchronizer);
            }
        }

        void GetSession()
        {
            GetNetworkAndSession();
        }

        /// <summary>
        /// Uses the network the user picked, unless one was passed to the constructor.
        /// </summary>
        void GetNetworkAndSession()
        {
            currentState = State.WaitForDeviceSelectResponse;
            wizardUI.NextButtonEnabled = false;

            INetwork network = selectedNetwork;
            if(!createdNetwork)
            {
                network = originalNetwork;
            }

            // GetSecurityCredentials is passed as a delegate, so the selector reads the
            // procedure's credentials when it calls it rather than at construction.
            deviceSelector = new DeviceSelector(
                network,
                true,
                wizardUI,
                progressViewModel,
                progressViewWpfElementHost,
                preserveSettingsViewModel.PreserveSettings,
                serviceProvider,
                GetSecurityCredentials,
                DeviceSelectionFinished,
                firmwareUpdateProcedure.Cancel,
                synchronizer);
        }

        AccountBasedSecurityCredentials GetSecurityCredentials()
        {
            return firmwareUpdateProcedure.AccountBasedSecurityCredentials;
        }

        /// <summary>
        /// The state check makes a late or repeated selection throw instead of resuming the
        /// procedure twice.
        /// </summary>
        void NetworkSelectionFinished(INetwork network)
        {
            VerifyCurrentStateIs(State.WaitForNetworkSelectResponse);
            wizardUI.NextButtonEnabled = false;
            selectedNetwork = network;
            firmwareUpdateProcedure.ContinueLoadWithNetwork(network);
        }

        /// <summary>
        /// Only the network and session are forwarded; the parameter document is not used here.
        /// </summary>
        void DeviceSelectionFinished(INetwork network, ISession session, IParameterDocument parameterDocument)
        {
            VerifyCurrentStateIs(State.WaitForDeviceSelectResponse);
            wizardUI.NextButtonEnabled = false;
            firmwareUpdateProcedure.ContinueLoadWithNetworkAndSession(network, session);
        }

        /// <summary>
        /// Sets the progress range in bytes even though only product information is being read at
        /// this point.
        /// </summary>
        void GettingProductInformation(long totalBytes)
        {
            currentState = State.WaitForProdIdReply;
            this.totalBytes = totalBytes;
            
            progressViewModel.MinValue = 0.0d;
            progressViewModel.MaxValue = this.totalBytes;
            progressViewModel.Message = "Reading Product Information...";
            
            wizardUI.SwitchPanel(progressViewWpfElementHost, "Loading Application", "Please wait");
        }

        void ProductIdMismatch()
        {
            currentState = State.WaitForProdIdMismatchResponse;
            nextAction = ContinueWithProductIdMismatch;
            wizardUI.NextButtonEnabled = true;
            messageViewModel.MessageImage = SystemIcons.Warning;
            messageViewModel.MessageText = ProductIdMismatchMessage;
            wizardUI.SwitchPanel(messageViewWpfElementHost, "Product Identifier Mismatch", "What do you want to do?");
        }
        
        /// <summary>
        /// Unlike the other responses, this one does not check currentState before resuming.
        /// </summary>
        void ContinueWithProductIdMismatch()
        {
            nextAction = null;
            wizardUI.NextButtonEnabled = false;
            firmwareUpdateProcedure.ContinueLoadAfterProductIdAcknowledge();
        }

        /// <summary>
        /// SettingsSelector calls GroupSelectionFinished, which reads its SelectedGroups and passes
        /// them to the procedure.
        /// </summary>
        void PromptForSettingsGroups(IParameterDocument parameterDocument)
        {
            currentState = State.WaitForSettingsGroupSelectResponse;
            groupSelector = new SettingsSelector(wizardUI, parameterDocument, GroupSelectionFinished);
            groupSelector.SelectGroups();
        }

        void GroupSelectionFinished()
        {
            firmwareUpdateProcedure.ContinueLoadWithGroups(groupSelector.SelectedGroups);
        }

        /// <summary>
        /// The progress range switches from bytes to a count of settings.
        /// </summary>
        void SaveSettingsStarted(long numberOfSettings)
        {
            wizardUI.NextButtonEnabled = false;
            currentState = State.WaitForSettingsSaveReply;
            progressViewModel.MinValue = 0;
            progressViewModel.MaxValue = numberOfSettings;
            progressViewModel.Message = "Saving Settings...";
            wizardUI.SwitchPanel(progressViewWpfElementHost, "Saving Settings", "Please wait");
        }

        /// <summary>
        /// For example, with 40 settings, a count of 0 shows "Saving 1 of 40"; a count of 40 leaves
        /// the message unchanged and sets progress to 40, and Math.Min keeps a larger count from
        /// passing the maximum.
        /// </summary>
        void SettingRead(long saveCount)
        {
            VerifyCurrentStateIs(State.WaitForSettingsSaveReply);

            if (saveCount < progressViewModel.MaxValue)
            {
                progressViewModel.Message = "Saving Settings...\n\nSaving " + (saveCount + 1) + " of " + progressViewModel.MaxValue + " settings.";
            }

            progressViewModel.Progress = Math.Min(saveCount, progressViewModel.MaxValue);
        }

        /// <summary>
        /// On success the delegate deletes the file at the target's current path, gives the
        /// settings a new path, then saves them; conversion and save failures both go to
        /// LoadFailed.
        /// </summary>
        void RequestToConvertSettings(SettingsFile settingsFile, ApplicationIdentifier appId)
        {
            convertSettings = new ConvertSettings(settingsFile, appId, wizardUI, serviceProvider,
                delegate(SettingsFile targetSettings)
                {
                    File.Delete(targetSettings.FilePath);
                    this.settingsFile = targetSettings;
                    // The name is the SID identifier, a space, then a timestamp with a month
                    // abbreviation from the current culture and dots between the time parts,
                    // ending in .wset.
                    this.settingsFile.FilePath = ApplicationProperties.Singleton.SettingsFileDirectory + @"\" + 
                        this.settingsFile.SidIdentifier.AsFilenameWithoutExtension + ' ' + DateTime.Now.ToString("yyyy-MMM-dd HH.mm.ss") + ".wset";
                    this.settingsFile.Save(SettingsFileSaved, LoadFailed,synchronizer);
                },
                LoadFailed);
            convertSettings.Start();
        }

        void SettingsFileSaved()
        {
            firmwareUpdateProcedure.ContinueLoadWithConvertedSettings(settingsFile);
        }

        /// <summary>
        /// Restores the byte range kept in totalBytes and resets progress to zero for the write
        /// phase.
        /// </summary>
        void FirmwareLoadingStarted()
        {
            currentState = State.FirmwareLoadingInitializing;
            progressViewModel.Progress = 0;
            progressViewModel.MinValue = 0;
            progressViewModel.MaxValue = totalBytes;
            progressViewModel.Message = string.Empty;
            wizardUI.SwitchPanel(progressViewWpfElementHost, "Loading Application", "Please wait");
        }

        void FirmwareLoadingStateChange(string state)
        {
            progressViewModel.Message = state;
            wizardUI.SwitchPanel(progressViewWpfElementHost, "Loading Application", "Please wait");
        }

        /// <summary>
        /// The credentials callback is handed to the login prompt, which supplies the entered
        /// credentials through it.
        /// </summary>
        void CredentialsRequested(ISession session, Action<AccountBasedSecurityCredentials> credentialsSupplied)
        {
            preconnectionSecurityLogin = new PreconnectionSecurityLogin(session.Identifier, wizardUI, credentialsSupplied);
            preconnectionSecurityLogin.PromptForCredentials();
        }

        /// <summary>
        /// Sets WaitForBootLogIn, which ContinueLoadAfterSecurityLogin checks before resuming the
        /// procedure.
        /// </summary>
        void RequestForProgrammingLogin(IProgrammingSecurityLoginOperationFactory securityLoginOperationFactory)
        {
            currentState = State.WaitForBootLogIn;
            securityLogin = new SecurityLogin(securityLoginOperationFactory, wizardUI, ContinueLoadAfterSecurityLogin);
            securityLogin.BeginLogIn();
        }

        void ContinueLoadAfterSecurityLogin()
        {
            VerifyCurrentStateIs(State.WaitForBootLogIn);
            nextAction = null;
            wizardUI.NextButtonEnabled = false;
            firmwareUpdateProcedure.ContinueLoadAfterSecurityLogin();
        }

        /// <summary>
        /// Switches panels only when another panel is showing, for example after a login prompt, so
        /// repeated writes do not rebuild the view.
        /// </summary>
        void FirmwareWrite(long byteCount)
        {
            currentState = State.WaitForFirmwareLoadReply;
            
            if (wizardUI.CurrentPanel != progressViewWpfElementHost)
            {
                wizardUI.SwitchPanel(progressViewWpfElementHost, "Loading Application", "Please wait");
            }
            // For example, 2500 bytes of 10500 reads "2 KB of 10.5 KB": the count uses integer
            // division while the total uses a double.
            progressViewModel.Message = "Writing to Memory...\n\n" + (byteCount / 1000).ToString() + " KB of " + (progressViewModel.MaxValue / 1000.0).ToString() + " KB";
            progressViewModel.Progress = byteCount;
        }

        /// <summary>
        /// Requests that arrive in any other state are ignored.
        /// </summary>
        void RequestForSidDocument(ISession session)
        {
            if (currentState == State.WaitForBootConnectReply)
            {
                // In the boot connect state the procedure receives a placeholder document built
                // only from the session's application ID.
                firmwareUpdateProcedure.ContinueWithSidDocument(new NullSidDocument(session.ApplicationId));
            }
            else if (currentState == State.WaitForFirmwareLoadReply)
            {
                FindSidFile(session);
            }
        }

        /// <summary>
        /// Tries the local SID provider first, then the device, and only then asks the user to
        /// choose a SID file; any exception cancels the load with its message and the application
        /// ID.
        /// </summary>
        void FindSidFile(ISession session)
        {
            ISidDocumentProvider sidDocumentController = (ISidDocumentProvider)serviceProvider.GetService(typeof(ISidDocumentProvider));
            ISidDocument sidDocument = null;
            try
            {
                sidDocument = sidDocumentController.GetSidDocument(session.ApplicationId);
                if (sidDocument != null)
                {
                    firmwareUpdateProcedure.ContinueWithSidDocument(sidDocument);
                    return;
                }
                else if(session.GetSidFromDevice(sidDocumentController, firmwareUpdateProcedure.Cancel))
                {
                    return;
                }

                sidNotFoundViewModel = new SidNotFoundViewModel(session.ApplicationId, serviceProvider, SidSelectionPanelSidSelected);
                // Unlike the other panels, this host is built new each time it is needed.
                wizardUI.SwitchPanel(new ElementHost(new SidSelectionView(), sidNotFoundViewModel), "SID File Selection", "Select the SID file to use.");
                wizardUI.NextButtonEnabled = false;
            }
            catch (Exception e)
            {
                if (sidDocument != null)
                {
                    sidDocument.Dispose();
                }
                // The full exception goes to the trace output, while the user only sees its
                // message through Cancel.
                Trace.WriteLine(e.ToString());
                firmwareUpdateProcedure.Cancel(e.Message + "\nApplication ID: " + session.ApplicationId);
                return;
            }
        }

        void SidSelectionPanelSidSelected()
        {
            // Runs when the user picks a SID file on the panel built in FindSidFile.
            firmwareUpdateProcedure.ContinueWithSidDocument(sidNotFoundViewModel.SidDocument);
        }

        void RequestForSecurityLogin(Device device)
        {
            // Replaces any SecurityLogin stored earlier; SecurityLoginFinished resumes the
            // procedure once login completes.
            securityLogin = new SecurityLogin(device, wizardUI, SecurityLoginFinished);
            securityLogin.BeginLogIn();
        }

        void SecurityLoginFinished()
        {
            firmwareUpdateProcedure.ContinueWithSecurity();
        }

        /// <summary>
        /// The procedure's finished callback goes straight to LoadSettings; the instance is kept so
        /// IsResettingDuringSettingLoad can query it and NotifyUserExit or Dispose can release it.
        /// </summary>
        void RequestToLoadSettings(SettingsFile settingsFile, IParameterDocument parameterDocument, Action finished)
        {
            currentState = State.WaitForSettingsLoadReply;
            wizardUI.SwitchPanel(progressViewWpfElementHost, "Loading Settings", "Please wait");
            wizardUI.NextButtonEnabled = false;
            loadSettings = new LoadSettings(settingsFile, parameterDocument, wizardUI, finished, firmwareUpdateProcedure.Cancel);
            loadSettings.Start();
        }

        /// <summary>
        /// False whenever no settings load exists, including after NotifyUserExit has released it.
        /// </summary>
        bool IsResettingDuringSettingLoad()
        {
            return (loadSettings != null) && loadSettings.IsResetting;
        }

        /// <summary>
        /// Throws with no message, so a callback arriving at the wrong step fails instead of
        /// advancing the procedure.
        /// </summary>
        void VerifyCurrentStateIs(State expectedState)
        {
            if (currentState != expectedState)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Values are only compared for equality, never by their order.
        /// </summary>
        enum State
        {
            WaitForWarningResponse,
            WaitForFileSelectResponse,
            WaitForPreserveResponse,
            WaitForNetworkSelectResponse,
            WaitForDeviceSelectResponse,
            WaitForSidIdentifierReply,
            WaitForProdIdReply,
            WaitForProdIdMismatchResponse,
            WaitForSettingsGroupSelectResponse,
            WaitForSettingsSaveReply,
            FirmwareLoadingInitializing,
            WaitForBootConnectReply,
            QueryingBootSecurity,
            WaitForBootLogIn,
            WaitForFirmwareLoadReply,
            WaitForSettingsLoadReply,
            WaitForUserFinishResponse
        };
    }
}
