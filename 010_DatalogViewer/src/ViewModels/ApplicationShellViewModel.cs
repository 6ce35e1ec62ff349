/*
 * Acts as the main window's view model. At construction it wires dialogs, commands and settings,
 * then routes opening, comparing, importing and closing of logs through a shared
 * LogViewingManagementService and the "ContentRegion" Prism region. The constructor pairs each
 * dialog view model with its view on a DialogService tied to the main window, and registers that
 * service and this object in the container. Command enablement depends on the service's open logs
 * and selection, so RefreshToolBars runs after anything that changes them, and the
 * SelectedLogUpdated event triggers the same refresh. OnShellLoaded needs the region to exist: it
 * sets the region's sort order and picks the change log or the welcome state from a saved setting.
 */
namespace DatalogViewer.ViewModels
{
    using Compare;
    using Dialog.ViewModels;
    using Dialog.Views;
    using Pritatia.Efi;
    using Pritatia.Efi.Apps;
    using Pritatia.Efi.App;
    using Pritatia.Efi.Database;
    using Pritatia.Efi.Database.User;
    using Pritatia.Efi.Datalog;
    using Pritatia.Efi.Logging;
    using Pritatia.Efi.Shell.Dialogs;
    using Pritatia.Efi.UserSettings;
    using Microsoft.Win32;
    using Models;
    using Prism.Commands;
    using Prism.Ioc;
    using Prism.Mvvm;
    using Prism.Regions;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using Views;

    /// <summary>
    /// Implements the application-information interface by registering itself in the container
    /// during SetupApplicationInformation, after the four assembly-attribute properties have been
    /// filled.
    /// </summary>
    public class ApplicationShellViewModel : BindableBase, IPritatiaApplicationInformation
    {
        private IContainerExtension _iocContainer;
        private IRegionManager _regionManager;

        private ShellVisualStates _visualState;
        public ShellVisualStates VisualState
        {
            get => _visualState;
            set
            {
                // SetProperty returns true only when the value actually differs, so the switch is
                // reached only on a real state change.
                if (SetProperty(ref _visualState, value))
                {
                    switch (_visualState)
                    {
                        case ShellVisualStates.WelcomeState:
                            break;
                        case ShellVisualStates.SingleLogState:
                            break;
                        case ShellVisualStates.ComparisonState:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the open logs, the selection and the comparison flag that the command predicates
        /// and handlers below read.
        /// </summary>
        public LogViewingManagementService LogViewingService { get; }
        public IDialogService DialogService { get; }
        /// <summary>
        /// Order matters here. Logger is resolved before SetupApplicationInformation, whose
        /// background sample copy logs through it. The DialogService is built from
        /// Application.Current.MainWindow, so the main window must already exist when this runs.
        /// </summary>
        public ApplicationShellViewModel(IContainerExtension container, IRegionManager regionManager)
        {
            _toolbarVisible = true;
            _iocContainer = container;
            _regionManager = regionManager;

            Logger = _iocContainer.Resolve<IPritatiaLogger>();

            LogViewingService = new LogViewingManagementService(_iocContainer, _regionManager);

            DialogService = new DialogService(Application.Current.MainWindow);

            // Registering the instance lets other types resolved from the container receive this
            // same dialog service.
            _iocContainer.RegisterInstance<IDialogService>(DialogService);

            // Each Register pairs a view model type with its window view; the Show and ShowDialog
            // calls in this class pass only view model instances and rely on these pairs.
            DialogService.Register<AboutViewModel, About>();
            DialogService.Register<FeedbackViewModel, Dialog.Views.Feedback>();
            DialogService.Register<LogPropertiesViewModel, LogProperties>();
            DialogService.Register<ScalarChannelConfigViewModel, ChannelConfigDialog>();
            DialogService.Register<MathChannelEditorViewModel, MathChannelEditor>();
            DialogService.Register<ChannelViewManagementViewModel, ChannelViewDialog>();
            DialogService.Register<ScatterViewModel, Scatter>();
            DialogService.Register<LoadProgressViewModel, LoadProgress>();
            DialogService.Register<ComparisonSelectionViewModel, ComparisonSelectionDialog>();

            _versionStringColor = Brushes.Black;
            SetupApplicationInformation();

            // The scatter plot is enabled only while the service reports logs available. WPF
            // re-reads these predicates only when RaiseCanExecuteChanged is called, which
            // RefreshToolBars does.
            ScatterPlotCommand = new DelegateCommand(DoScatterPlot, () => LogViewingService.LogsAvailable);
            MathChannelEditorCommand = new DelegateCommand(DoMathChannelEditor, CanMathChannelEditor);

            // Comparison needs at least two open logs: with 2 open the command is enabled, with 1
            // it is not.
            AddCompareCommand = new DelegateCommand(DoAddCompare, () => LogViewingService.OpenLogs.Count > 1);
            ImportCommand = new DelegateCommand(DoImport, CanImport);

            FeedbackCommand = new DelegateCommand(DoFeedback);
            FindCommand = new DelegateCommand(DoFind);
            HelpCommand = new DelegateCommand(DoHelp);
            AboutCommand = new DelegateCommand(DoAbout);
            ApplicationSettingsCommand = new DelegateCommand(DoOpenAppSettings);

            ShellLoadedCommand = new DelegateCommand(OnShellLoaded);
            TabCloseCommand = new DelegateCommand<object>(OnTabCloseCommand);
            ChangeLogCommand = new DelegateCommand(ShowChangeLog);

            // A selection change refreshes command state and may close an open scatter plot,
            // through LogViewingServiceOnSelectedLogUpdated.
            LogViewingService.SelectedLogUpdated += LogViewingServiceOnSelectedLogUpdated;

            // The saved toolbar flag overrides the true set at the top, and the toolbar stays
            // visible if no settings service resolves. Writing the field directly skips the
            // ToolbarVisible setter, which would write the value straight back to settings.
            var settings = _iocContainer.Resolve<ISettings>();
            if (settings != null)
            {
                _toolbarVisible = settings.Get("toolbrVis", true);
            }
        }

        /// <summary>
        /// Backing field for ToolbarVisible, persisted under the "toolbrVis" key whenever the
        /// property changes.
        /// </summary>
        private bool _toolbarVisible;

        #region Application Info
        /// <summary>
        /// Only refreshes the status bar items, which needs nothing but the container and settings.
        /// </summary>
        public void Initialize()
        {
            RefreshStatusBarItems();
        }
        /// <summary>
        /// Reloads the active tuner name from settings, but only when the running application
        /// implements the application interface tested below; otherwise ActiveTuner keeps its
        /// value. A missing key yields an empty string.
        /// </summary>
        public void RefreshStatusBarItems()
        {
            if (System.Windows.Application.Current is IPritatiaApplication application)
            {
                var settings = _iocContainer.Resolve<ISettings>();
                if (settings != null)
                {
                    ActiveTuner = settings.Get("tmpTunerName", string.Empty);
                }
            }
        }
        /// <summary>
        /// Sample copying starts first and continues in the background. Each attribute lookup sits
        /// in its own try: a missing attribute makes the cast result null, the member access
        /// throws, and only that property stays null. The user log folder is created last if
        /// absent, and a failure to create it is ignored.
        /// </summary>
        public void SetupApplicationInformation()
        {
            CopySampleLogs();

            try
            {
                this.Company =
                    ((System.Reflection.AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute), false)).Company;
            }
            catch
            {
            }
            try
            {
                Copyright =
                    ((System.Reflection.AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute), false)).Copyright;
            }
            catch
            {
            }
            try
            {
                Product =
                    ((System.Reflection.AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute), false)).Product; ;
            }
            catch
            {
            }
            try
            {
                Title =
                    ((System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute), false)).Title;
            }
            catch
            {
            }

            // Registers this instance as the application-information service once the attribute
            // values are in place.
            this._iocContainer.RegisterInstance<IPritatiaApplicationInformation>(this);

            try
            {
                var root = this.UserLogRootPath;
                if (!Directory.Exists(root))
                {
                    Directory.CreateDirectory(root);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Resolves to a fixed two-level subfolder of the user's Documents folder. It is the
        /// destination for copied sample logs and the starting folder of the import dialog.
        /// </summary>
        private string UserLogRootPath
        {
            get
            {
                var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return Path.Combine(myDocuments, "Pritatia", "Dash");
            }
        }

        public IPritatiaLogger Logger { get; set; }
        #endregion

        #region Commands

        public DelegateCommand<object> TabCloseCommand { get; private set; }
        /// <summary>
        /// The change log view is removed directly and its show-at-start setting is cleared; any
        /// other view is treated as a log and closed through the log service. If that leaves the
        /// region empty, the shell returns to the welcome state, commands are refreshed and an open
        /// scatter plot is closed.
        /// </summary>
        public void OnTabCloseCommand(object tabItem)
        {
            var region = _regionManager.Regions["ContentRegion"];

            if (tabItem is ChangeLog)
            {
                var settings = _iocContainer.Resolve<ISettings>();
                region.Remove(tabItem);

                // OnShellLoaded reads this key with a default of true, so the change log keeps
                // appearing at start until it has been closed once.
                settings.Set("shShwChgLog", false);
            }
            else
            {
                LogViewingService.CloseLog(tabItem);
            }

            if (!region.Views.Any())
            {
                VisualState = ShellVisualStates.WelcomeState;
                RefreshToolBars();

                _openScatterPlot?.Close();
                _openScatterPlot = null;
            }
        }

        public DelegateCommand ChangeLogCommand { get; private set; }
        /// <summary>
        /// An existing change log view is activated instead of adding a second one. Otherwise a new
        /// view is resolved, added and activated, and the shell switches to the single-log state.
        /// </summary>
        private void ShowChangeLog()
        {
            var region = _regionManager.Regions["ContentRegion"];

            foreach (var view in region.Views)
            {
                if (view is ChangeLog)
                {
                    region.Activate(view);
                    return;
                }
            }

            var changeLogView = _iocContainer.Resolve<ChangeLog>();
            region.Add(changeLogView);
            region.Activate(changeLogView);
            VisualState = ShellVisualStates.SingleLogState;
        }

        /// <summary>
        /// Makes WPF re-query CanExecute for the four commands whose predicates depend on the open
        /// logs or the selection. The casts hold because the constructor assigns DelegateCommand
        /// instances to these properties.
        /// </summary>
        private void RefreshToolBars()
        {
            ((DelegateCommand)ScatterPlotCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)MathChannelEditorCommand).RaiseCanExecuteChanged();

            ((DelegateCommand)AddCompareCommand).RaiseCanExecuteChanged();
            ((DelegateCommand)ImportCommand).RaiseCanExecuteChanged();
        }

        private string _modeDescription;
        /// <summary>
        /// Raises a change notification only when the text differs, the same check SetProperty
        /// makes for the other properties.
        /// </summary>
        public string ModeDescription
        {
            get => _modeDescription;
            set
            {
                if (_modeDescription != value)
                {
                    _modeDescription = value;
                    RaisePropertyChanged(nameof(ModeDescription));
                }
            }
        }

        public string Product { get; protected set; }
        public string Company { get; protected set; }
        public string Copyright { get; protected set; }
        public string Title { get; protected set; }

        /// <summary>
        /// A changed value is saved at once under the same key the constructor reads.
        /// </summary>
        public bool ToolbarVisible
        {
            get => _toolbarVisible;
            set
            {
                if (SetProperty(ref _toolbarVisible, value))
                {
                    var settings = _iocContainer.Resolve<ISettings>();
                    if (settings != null)
                    {
                        settings.Set("toolbrVis", _toolbarVisible);
                    }
                }
            }
        }


        private string _versionString;

        public string VersionString
        {
            get => _versionString;
            set => SetProperty(ref _versionString, value);
        }

        private Brush _versionStringColor;

        public Brush VersionStringColor
        {
            get => _versionStringColor;
            set => SetProperty(ref _versionStringColor, value);
        }


        private string _activeTunerName;

        /// <summary>
        /// Filled by RefreshStatusBarItems from the "tmpTunerName" setting.
        /// </summary>
        public string ActiveTuner
        {
            get => _activeTunerName;
            set => SetProperty(ref _activeTunerName, value);
        }

        /// <summary>
        /// Used to find sample logs, as the default in the open and save dialogs, and appended to
        /// import targets that lack it.
        /// </summary>
        internal const string DefaultUserFileExtension = ".hdl";

        /// <summary>
        /// The copy runs on a background task. Because the method is async void,
        /// SetupApplicationInformation carries on without waiting. Each .hdl file at the top level
        /// of the SampleLogs folder under the current directory is copied into the user log folder,
        /// overwriting any earlier copy. Any exception ends the remaining copies and is only logged
        /// at info level.
        /// </summary>
        private async void CopySampleLogs()
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    string outputPath = Path.Combine(Directory.GetCurrentDirectory(), "SampleLogs");

                    foreach (var source in Directory.EnumerateFiles(outputPath, $"*{DefaultUserFileExtension}", SearchOption.TopDirectoryOnly))
                    {
                        var dest = Path.Combine(UserLogRootPath, Path.GetFileName(source));
                        System.IO.File.Copy(source, dest, true);
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Info($"cpy smpls:{ex.Message}");
            }
        }

        internal void DoNewLog()
        {
            MessageBox.Show("New Log");
        }

        internal void DoViewData()
        {

        }
        public ICommand SetAutomaticCommand { get; }
        private void DoSetAutomatic()
        {
            MessageBox.Show("Auto set");
        }
        private bool CanSetAutomatic()
        {
            return true;
        }
        /// <summary>
        /// The one scatter plot window allowed at a time, or null when none is open. Its Closed
        /// handler resets it, so any code that closes the window also brings the field back to
        /// null.
        /// </summary>
        IDialogView _openScatterPlot;
        /// <summary>
        /// Unsubscribes before clearing the field, so the closed window no longer references this
        /// handler.
        /// </summary>
        private void OpenScatterPlot_Closed(object sender, EventArgs e)
        {
            _openScatterPlot.Closed -= OpenScatterPlot_Closed;
            _openScatterPlot = null;
        }
        /// <summary>
        /// An open scatter plot was built from the log selected when it opened, so it is closed
        /// when a different log becomes selected; the Closed handler then clears the field. If the
        /// selection became null, the plot stays open.
        /// </summary>
        private void ChangeScatterPlot()
        {
            if (_openScatterPlot != null)
            {
                if (LogViewingService.SelectedLog != null)
                {
                    // close first
                    _openScatterPlot.Close();
                }
            }
        }

        public ICommand ScatterPlotCommand { get; }
        /// <summary>
        /// Opens a modeless scatter plot of the selected log's Primary data when logs are available
        /// and none is open; an already open plot is focused instead. With logs available but
        /// nothing selected, nothing happens.
        /// </summary>
        private void DoScatterPlot()
        {
            if (LogViewingService.LogsAvailable && _openScatterPlot == null)
            {

                var selectedLog = LogViewingService.SelectedLog;
                if (selectedLog is object)
                {
                    var dvm = new ScatterViewModel(selectedLog.Primary);

                    _openScatterPlot = DialogService.Show<ScatterViewModel>(dvm);

                    _openScatterPlot.Closed += OpenScatterPlot_Closed;
                }
            }
            else if (_openScatterPlot != null)
            {
                _openScatterPlot.Focus();
            }
        }
        public ICommand MathChannelEditorCommand { get; }
        /// <summary>
        /// Shows the math channel editor modally for the selected log, and does nothing when no log
        /// is selected; the dialog result is not used.
        /// </summary>
        private void DoMathChannelEditor()
        {
            var selectedVm = LogViewingService.SelectedLog;
            if (selectedVm is object)
            {
                var mcevm = new MathChannelEditorViewModel(selectedVm);
                var dataToDisplay = DialogService.ShowDialog<MathChannelEditorViewModel>(mcevm);
            }
        }
        private bool CanMathChannelEditor()
        {
            return true;
        }

        public ICommand FindCommand { get; }
        /// <summary>
        /// Cancel does nothing. A chosen file goes to ShowLogFile, which throws
        /// FileNotFoundException if the file no longer exists.
        /// </summary>
        private void DoFind()
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = DefaultUserFileExtension,
                Filter = "Pritatia Data Log Files|*.hdl"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                ShowLogFile(openFileDialog.FileName);
            }
        }

        public ICommand AddCompareCommand { get; }
        /// <summary>
        /// The early returns cover the case with no open logs and a comparison already in progress.
        /// Only on OK is a ComparisonViewModel built from the chosen items and opened as another
        /// log in the service. AddCompareCommand is then re-evaluated, because the open-log count
        /// has changed.
        /// </summary>
        private void DoAddCompare()
        {
            if (LogViewingService.OpenLogs.Count == 0)
            {
                MessageBox.Show("Possibly bring up a list of recent logs?");
                return;
            }

            if (LogViewingService.Comparing)
            {
                MessageBox.Show("Add check boxes to deselect ChartData items.");
                return;
            }

            var compareViewModel = new ComparisonSelectionViewModel(LogViewingService.OpenLogs);
            var result = DialogService.ShowDialog<ComparisonSelectionViewModel>(compareViewModel);

            if (result == true)
            {
                var newVm = new ComparisonViewModel(compareViewModel.Selected, _iocContainer);
                string descr = "Compare:";
                foreach (var item in compareViewModel.Selected)
                {
                    descr += $"\r\n{item.ToString()}";
                }
                LogViewingService.OpenLog(newVm);
                ((DelegateCommand)AddCompareCommand).RaiseCanExecuteChanged();
            }
        }


        public ICommand ImportCommand { get; }
        /// <summary>
        /// Copies the selected file-backed log to a path the user picks, then records that copy as
        /// a run in the user database. The save dialog starts in the user log folder and suggests
        /// the log's name as the file name.
        /// </summary>
        private async void DoImport()
        {
            if (LogViewingService.SelectedLog is FileDatalogViewModel vm)
            {
                var dlg = new SaveFileDialog();

                dlg.InitialDirectory = UserLogRootPath;
                dlg.Title = "Select Directory";

                dlg.FileName = vm.ToString();
                dlg.Filter = "Log name|*.hdl"; // Filter files by extension
                dlg.AddExtension = true;
                dlg.DefaultExt = DefaultUserFileExtension;

                // Show save file dialog box
                bool? result = dlg.ShowDialog();

                // Process save file dialog box results
                if (result == true)
                {
                    // Save document
                    string filename = dlg.FileName;
                    var withExtension = filename;
                    // Ensures the extension: "run1" becomes "run1.hdl" and "run1.hdl" is kept as
                    // is. EndsWith is case-sensitive here, so "run1.HDL" gets a second extension.
                    if (!withExtension.EndsWith(DefaultUserFileExtension))
                    {
                        withExtension += DefaultUserFileExtension;
                    }
                    // copy the log here first
                    using (var sourceStream = new FileStream(vm.Primary.SourceUri.LocalPath, FileMode.Open, FileAccess.Read))
                    {
                        // The save dialog has already asked whether to replace an existing file.
                        using (FileStream destinationStream = new FileStream(withExtension, FileMode.Create, FileAccess.Write))
                        {
                            sourceStream.CopyTo(destinationStream);
                            destinationStream.Close();
                        }
                        sourceStream.Close();
                    }

                    // add the log to the run
                    try
                    {
                        // Run creation starts only after the copy has finished and uses the copied
                        // path. Its failures are logged with that path, not shown to the user.
                        var runService = new RunService(_iocContainer.Resolve<PritatiaUserDb>());
                        await runService.CreateRunFromDatalog(withExtension);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Crtn Log:{withExtension}:{ex.Message}");
                    }

                }
            }
        }
        /// <summary>
        /// Matches the type test in DoImport, so import is offered only for a selected file-backed
        /// log.
        /// </summary>
        private bool CanImport()
        {
            return LogViewingService.SelectedLog is FileDatalogViewModel;
        }


        public ICommand FeedbackCommand { get; }
        private void DoFeedback()
        {
            var fbvm = new FeedbackViewModel(_iocContainer);
            DialogService.ShowDialog<FeedbackViewModel>(fbvm);
        }

        public ICommand AboutCommand { get; }
        private void DoAbout()
        {
            // The About view model receives the installer service resolved from the container,
            // together with the container itself.
            var avm = new AboutViewModel(this._iocContainer.Resolve<IApplicationInstaller>(), this._iocContainer);
            DialogService.ShowDialog<AboutViewModel>(avm);
        }

        public ICommand HelpCommand { get; }
        private void DoHelp()
        {
            // Help opens the change log tab, or activates it if it is already open.
            ShowChangeLog();
        }

        public ICommand ApplicationSettingsCommand { get; }
        private void DoOpenAppSettings()
        {
            // Uses Prism's dialog service rather than the DialogService property. It opens the
            // dialog registered under "AppSettingsDialog" with empty parameters, and the callback
            // ignores the result.
            var dialogService = _iocContainer.Resolve<Prism.Services.Dialogs.IDialogService>();

            Prism.Services.Dialogs.IDialogParameters p = new Prism.Services.Dialogs.DialogParameters();
            dialogService.ShowDialog("AppSettingsDialog", p, r => { });
        }
        #endregion

        /// <summary>
        /// A missing file raises FileNotFoundException, which WelcomeViewModel.DoOpenRecentLog
        /// catches to offer removal. If OpenLogFile returns null, nothing else changes. On success
        /// the shell enters the single-log state, commands are refreshed, and the log moves to the
        /// top of the recent list both in storage and on the welcome panel.
        /// </summary>
        public void ShowLogFile(string path)
        {
            FileInfo log = new FileInfo(path);
            if (log.Exists)
            {
                var newVm = LogViewingService.OpenLogFile(log);
                if (newVm is object)
                {
                    VisualState = ShellVisualStates.SingleLogState;
                    RefreshToolBars();

                    // Recent items are stored in the circular stack named "wlcm", the same stack
                    // WelcomeViewModel reads and edits.
                    var mruStack = CircularStack.Get(_iocContainer.Resolve<PritatiaUserDb>(), "wlcm");
                    try
                    {
                        var item = newVm.RecentItem;
                        mruStack.Push(item.ToString(true), item.LocalSource);

                        if (Application.Current.MainWindow is ApplicationShell shell)
                        {
                            if (shell.welcomePanel is Welcome welcome)
                            {
                                if (welcome.DataContext is WelcomeViewModel wvm)
                                {
                                    // reorder in view
                                    for (int i = 0; i < wvm.Recent.Count; i++)
                                    {
                                        // An equal entry is removed before inserting at index 0,
                                        // so reopening a log moves it to the front instead of
                                        // duplicating it. For example, opening C turns [A,B,C]
                                        // into [C,A,B].
                                        if (wvm.Recent[i].Equals(item))
                                        {
                                            wvm.Recent.RemoveAt(i);
                                            break;
                                        }
                                    }
                                    wvm.Recent.Insert(0, item);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A recent-list failure is logged and does not undo the log that was just
                        // opened.
                        Logger.Error($"Failed to save to recent files<{mruStack}>: {ex.Message}");
                    }
                }
            }
            else
            {
                throw new FileNotFoundException("Log file not found", path);
            }
        }

        private void LogViewingServiceOnSelectedLogUpdated(object sender, EventArgs e)
        {
            RefreshToolBars();
            ChangeScatterPlot();
        }

        public ICommand ShellLoadedCommand { get; }
        /// <summary>
        /// Sets the region's sort comparison before a view is added here. The change log shows at
        /// start unless it was closed earlier, which saves "shShwChgLog" as false; otherwise the
        /// shell shows the welcome state.
        /// </summary>
        public void OnShellLoaded()
        {
            var settings = _iocContainer.Resolve<ISettings>();

            var region = _regionManager.Regions["ContentRegion"];
            region.SortComparison = LogViewingManagementService.ChartViewCompare;

            if (settings.Get("shShwChgLog", true))
            {
                var changeLogView = _iocContainer.Resolve<ChangeLog>();
                region.Add(changeLogView);

                VisualState = ShellVisualStates.SingleLogState;
            }
            else
            {
                VisualState = ShellVisualStates.WelcomeState;
            }
        }
    }
}
