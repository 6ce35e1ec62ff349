/*
 * Base view models for a Prism WPF app. BaseViewModel holds the container and a logger, and finds
 * bindable parameters by reflecting over its own public properties. It also turns view Loaded and
 * Closing events, bound to its commands, into overridable hooks. PersistentPropertiesViewModel
 * restores properties tagged with PersistentProperty from ISettings while it is being constructed,
 * then saves them whenever SetPersistentProperty reports a change; the _initializing flag keeps
 * the restore from writing back. UpdatableShellViewModel must run DoAsyncUpdateCheck first,
 * because DoUpdateAsync only downloads once that check has stored a next version.
 */
using Pritatia.Efi.App;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Sdk;
using Pritatia.Efi.UserSettings;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using UnitsNet;

namespace Pritatia.Efi.Primitives.ViewModels
{
    /// <summary>
    /// The container passed to the primary constructor is kept in IoC and also read by the Logger
    /// initializer.
    /// </summary>
    public abstract class BaseViewModel(IContainerExtension ioc) : BindableBase, IDisposable
    {
        public IContainerExtension IoC { get; } = ioc;

        private double _activeContentScale = 1;

        public double ActiveScale
        {
            get => _activeContentScale;
            set
            {
                SetProperty(ref _activeContentScale, value);
            }
        }

        /// <summary>
        /// When no IPritatiaLoggerProvider is registered, null is passed on to
        /// DebugLogger.SafeLogger.
        /// </summary>
        public IPritatiaLogger Logger { get; } = DebugLogger.SafeLogger(ioc.IsRegistered<IPritatiaLoggerProvider>()
            ? ioc.Resolve<IPritatiaLoggerProvider>().GetLogger("Vm")
            : null);

        string _logPrefix = null;
        public string LogPrefix
        {
            get
            {
                // Computed on first use and cached; GetType() gives the runtime derived type, so a
                // ShellViewModel instance gets the prefix "ShellViewModel".
                if (_logPrefix == null)
                {
                    string n = GetType().Name ?? "";
                    _logPrefix = n;
                }
                return _logPrefix;
            }
        }

        protected void Log(string message, PritatiaLogLevels level = PritatiaLogLevels.Info)
        {
            // Trace and Debug messages are dropped and unlisted levels go out as Info;
            // Log("saved", Warning) in a ShellViewModel writes "ShellViewModel|saved".
            switch (level)
            {
                case PritatiaLogLevels.Trace:
                case PritatiaLogLevels.Debug:
                    break;
                case PritatiaLogLevels.Info:
                    Logger.Info($"{LogPrefix}|{message}");
                    break;
                case PritatiaLogLevels.Warning:
                    Logger.Warning($"{LogPrefix}|{message}");
                    break;
                case PritatiaLogLevels.Error:
                    Logger.Error($"{LogPrefix}|{message}");
                    break;
                case PritatiaLogLevels.Fatal:
                    Logger.Fatal($"{LogPrefix}|{message}");
                    break;
                default:
                    Logger.Info($"{LogPrefix}|{message}");
                    break;
            }

        }

        /// <typeparam name="T">The type of <see cref="IPritatiaBindableParameter"/> class to retrieve.</typeparam>
        public IEnumerable<T> GetPritatiaBindables<T>()
            where T : IPritatiaBindableParameter
        {
            // Calls every public property getter on the runtime type; properties holding null fail
            // both type tests and are skipped, and results keep reflection order.
            List<T> l = [];
            foreach (var p in GetType().GetProperties())
            {
                var addProp = p.GetValue(this);
                if (addProp is IPritatiaBindableParameter && addProp is T tAddProp)
                {
                    l.Add(tAddProp);
                }
            }
            return l;
        }

        /// <summary>
        /// Returns the first property whose bindable either has this Id or is a table bindable
        /// whose PartOf reports the parameter as one of its cells; null if none matches.
        /// </summary>
        public IPritatiaBindableParameter? GetPritatiaBindable(Sdk.Parameters parameter)
        {
            foreach (var p in GetType().GetProperties())
            {
                var pritatiaBindable = p.GetValue(this) as IPritatiaBindableParameter;
                if (pritatiaBindable != null)
                {
                    // primary id
                    if (pritatiaBindable.Id == parameter)
                        return pritatiaBindable;

                    // table cells

                    if (pritatiaBindable is Tables.BasePritatiaTableBindable ht)
                    {
                        if (ht.PartOf(parameter, out var orientation))
                            return ht;
                    }
                }
            }
            return null;
        }


        public IEnumerable<IPritatiaBindableParameter> GetPritatiaBindables(Func<IPritatiaBindableParameter, bool> p)
        {
            // Filters the full list of IPritatiaBindableParameter properties with the caller's
            // predicate.
            return GetPritatiaBindables().Where((b) => p(b));
        }

        public IEnumerable<IPritatiaBindableParameter> GetPritatiaBindables()
        {
            return GetPritatiaBindables<IPritatiaBindableParameter>();
        }

        /// <summary>
        /// Called by LoadedCommand with the event args the view passes in.
        /// </summary>
        protected virtual void OnViewLoaded(RoutedEventArgs arg)
        {
        }

        /// <summary>
        /// Called by ClosingCommand; an override can set args.Cancel to ask the view to stay open.
        /// </summary>
        protected virtual void OnViewClosing(CancelEventArgs args)
        {
        }

        #region disposable

        public virtual void Dispose()
        {
        }

        #endregion

        #region events

        DelegateCommand<RoutedEventArgs> _loadedCommand;
        public DelegateCommand<RoutedEventArgs> LoadedCommand
        {
            get
            {
                // Created on first access and then reused, so the view always binds to the same
                // command instance.
                return _loadedCommand ?? (_loadedCommand =
                    new DelegateCommand<RoutedEventArgs>((arg) =>
                    {
                        OnViewLoaded(arg);
                    }));
            }
        }

        DelegateCommand<CancelEventArgs> _closingCommand;
        public DelegateCommand<CancelEventArgs> ClosingCommand
        {
            get
            {
                return _closingCommand ?? (_closingCommand =
                    new DelegateCommand<CancelEventArgs>((arg) =>
                    {
                        OnViewClosing(arg);
                    }));
            }
        }

        #endregion
    }

    public class PersistentPropertiesViewModel : BaseViewModel
    {
        protected ISettings UserSettings { get; }

        public PersistentPropertiesViewModel(IContainerExtension ioc) : base(ioc)
        {
            // ISettings must be resolved before the restore, which runs before any derived
            // constructor body, so those bodies can still overwrite restored values.
            UserSettings = IoC.Resolve<ISettings>();
            InitPersistentProperties();

        }

        private static string? _ass;

        /// <summary>
        /// Cached in a static; GetExecutingAssembly names the assembly holding this class, not the
        /// assembly of the derived view model.
        /// </summary>
        private static string KeyAssembly
        {
            get
            {
                if (_ass == null)
                {
                    _ass = Assembly.GetExecutingAssembly().GetName().Name;
                }
                return _ass;
            }
        }

        private string? PropKey(PersistentProperty propAttr, string propName)
        {
            // An explicit attribute key wins. Otherwise, with assembly "A", type "N.ShellVm" and
            // property "Theme", the key is "A.N.ShellVm.Theme".
            string? key = propAttr.Key?.ToString();
            if (string.IsNullOrEmpty(key))
                key = $"{KeyAssembly}.{GetType()}.{propName}";
            return key;
        }

        protected void Save<T>(string key, T value)
        {
            try
            {
                // A failing store is only logged with its key and value; the property keeps its
                // new value in memory.
                UserSettings.Set(key, value);
            }
            catch (Exception)
            {
                Logger.Error($"persist:{key},{value}");
            }
        }


        /// <summary>
        /// True while InitPersistentProperties writes properties, so setter calls made by the
        /// restore don't save straight back.
        /// </summary>
        protected bool _initializing = false;

        protected bool SetPersistentProperty<T>(ref T storage, T value, [CallerMemberName] string propName = "")
        {
            // Saves only when SetProperty saw a real change and no restore is running; propName
            // comes from CallerMemberName and must name a public property that has the attribute.
            if (SetProperty(ref storage, value, propName))
            {
                if (!_initializing)
                {
                    var prop = GetType().GetProperty(propName);
                    if (prop != null)
                    {
                        var attrs = (PersistentProperty[])prop.GetCustomAttributes(typeof(PersistentProperty), true);
                        if (attrs.Length > 0)
                        {
                            // Only the first PersistentProperty attribute is used.
                            string key = PropKey(attrs[0],prop.Name);
                            Save(key, value);
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public void InitPersistentProperties()
        {
            // For each tagged property a stored value wins, then a non-null Default; otherwise the
            // property is left as it was.
            _initializing = true;
            try
            {
                var properties = this.GetType().GetProperties();
                foreach (var prop in properties)
                {
                    var attrs = (PersistentProperty[])prop.GetCustomAttributes(typeof(PersistentProperty), true);
                    if (attrs.Length > 0)
                    {
                        string key = PropKey(attrs[0], prop.Name);
                        object? def = attrs[0].Default;
                        object? v = null;
                        
                        // The stored value is read as the property's declared type.
                        if (UserSettings.TryGet(key, prop.PropertyType, out v))
                        {
                            // SetValue runs the property's setter, which is where
                            // SetPersistentProperty sees _initializing and skips the save.
                            prop.SetValue(this, v);
                        }
                        else if (def != null)
                        {                            
                            prop.SetValue(this, def);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // One failure ends the loop, so tagged properties after it keep their current
                // values.
                Logger.Error($"rstorng props:"+ex.Message);
            }
            // Reset after the catch, so later changes are saved even when restoring failed.
            _initializing = false;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PersistentProperty : Attribute
    {
        public string? Key { get; set; }
        public object? Default { get; set; }

        public PersistentProperty()
        {

        }
        /// <summary>
        /// Key and default are both given here; the parameterless form leaves both null, so the key
        /// falls back to the generated one.
        /// </summary>
        public PersistentProperty(string key, object defaultval)
        {
            this.Key = key;
            Default = defaultval;
        }
    }

    public abstract class UpdatableShellViewModel : PersistentPropertiesViewModel
    {
        public UpdatableShellViewModel(IContainerExtension ioc)
            : base(ioc)
        { }

        string? _appVersionString = null;
        bool _updateAvailable = false;

        protected async void DoAsyncUpdateCheck()
        {
            if (IoC.IsRegistered<IAssemblyVersionProvider>())
            {
                IAssemblyVersionProvider avp = IoC.Resolve<IAssemblyVersionProvider>();
                // The version string is stored before the update check runs.
                avp.GetVersion(out string ver);
                ApplicationVersion = ver;
            }
            else
                Logger.Warning($"Unable to determine app version");

            try
            {
                // Resolving inside the try means a missing installer registration is logged as an
                // error instead of escaping this async void method.
                var updatr = IoC.Resolve<IApplicationInstaller>();
                Logger.Info("chk for updates using IApplicationInstaller...");
                var ver = await updatr.CheckForUpdates();
                _nextVersion = ver;
                Logger.Info($"chk:{_nextVersion?.ToString()}");
                // A non-null result is kept for DoUpdateAsync and shows the update option.
                if (_nextVersion != null)
                    UpdateAvailable = true;
            }
            catch (Exception ex)
            {
                Logger.Error($"chkn for update:{ex.Message}");
            }
        }

        public string? ApplicationVersion
        {
            get => _appVersionString;
            set
            {
                SetProperty(ref _appVersionString, value);
            }
        }

        public bool UpdateAvailable
        {
            get => _updateAvailable;
            set
            {
                SetProperty(ref _updateAvailable, value);
            }
        }


        DelegateCommand? _updateCommand;
        public DelegateCommand UpdateCommand
        {
            get
            {
                return _updateCommand ?? (_updateCommand = new DelegateCommand(DoUpdateAsync));
            }
        }

        private Version? _nextVersion = null;

        private bool _updateInProgress = false;

        protected async void DoUpdateAsync()
        {
            // The update option is hidden on every call, including calls that are refused below.
            UpdateAvailable = false; //dis-appear

            var hasUpdatr = IoC.IsRegistered<IApplicationInstaller>();
            // Runs only when no download is running, a check has found a version, and an installer
            // is registered.
            if (!_updateInProgress && _nextVersion != null && hasUpdatr)
            {
                _updateInProgress = true;
                var appUpdatr = IoC.Resolve<IApplicationInstaller>();
                // Subscribed before the download starts; because the catch swallows errors, the
                // handler is always removed afterwards.
                appUpdatr.UpdateProgress += AppUpdatr_UpdateProgress;

                try
                {
                    RaisePropertyChanged(nameof(UpdateInProgress));
                    bool downloadOnly = true;
                    // ConfigureAwait(true) resumes on the captured context, so the property resets
                    // below run there.
                    await appUpdatr.DownloadUpdate(_nextVersion, downloadOnly).ConfigureAwait(true);
                }
                catch (Exception ex)
                {
                    Logger.Error($"updating app:{ex.Message}");
                }
                appUpdatr.UpdateProgress -= AppUpdatr_UpdateProgress;

                // Cleared without notification; only the progress handler raises UpdateStatus
                // changes.
                UpdateStatus = null;
                UpdateInProgress = false;
            }
            else
            {
                Logger.Warning($"Can't update: {_updateInProgress}, {_nextVersion}, {hasUpdatr}");
            }
        }

        /// <summary>
        /// Has no change notification of its own.
        /// </summary>
        public UpdateStatus? UpdateStatus { get;  set; }

        private void AppUpdatr_UpdateProgress(UpdateStatus status)
        {
            UpdateStatus = status;
            // The notification is sent through the dispatcher because progress may be reported on
            // another thread; without a registered IDispatcher the status is stored but no
            // notification is raised.
            if (IoC.IsRegistered<IDispatcher>())
                IoC.Resolve<IDispatcher>().Invoke(() =>
                {
                    RaisePropertyChanged(nameof(UpdateStatus));
                });
        }

        public bool UpdateInProgress
        {
            get => _updateInProgress;
            set
            {
                SetProperty(ref _updateInProgress, value);
            }
        }
    }
}
