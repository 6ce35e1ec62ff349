/*
 * The base of every settings-dialog page, tracking whether the page has unsaved edits. The page
 * listens to its own PropertyChanged. Any property other than Dirty that a subclass raises sets
 * Dirty. Each change of Dirty makes the dialog's OK command re-evaluate. Dispose removes that
 * self-subscription.
 */
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.ComponentModel;

namespace DatalogViewer.Dialog.ViewModels
{
    /// <summary>
    /// One page of the settings dialog. Any property change marks the page dirty.
    /// </summary>
    public abstract class BaseAppSettingsViewModel : BindableBase, IDisposable
    {
        private readonly AppSettingsViewModel _settingsVm;
        private bool _dirty;

        protected BaseAppSettingsViewModel(IContainerExtension container, AppSettingsViewModel settingsVm)
        {
            Container = container;
            _settingsVm = settingsVm;
            // Fields that subclass constructors assign directly, without going through setters,
            // raise no event, so loading a page leaves it clean.
            PropertyChanged += OnPagePropertyChanged;
        }

        public IContainerExtension Container { get; }

        public virtual string Title => GetType().Name;

        public bool Dirty
        {
            get => _dirty;
            set
            {
                // SetProperty reports true only for a real change, so setting true again refreshes
                // nothing.
                if (SetProperty(ref _dirty, value))
                {
                    _settingsVm?.OkCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        public abstract void CommitChanges();

        /// <summary>
        /// Pages may override this to refuse saving.
        /// </summary>
        internal virtual bool CanSave() => true;

        private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Skipping Dirty lets it be cleared. Otherwise setting it to false would raise this
            // handler and set it straight back to true.
            if (e.PropertyName != nameof(Dirty))
            {
                Dirty = true;
            }
        }

        public virtual void Dispose()
        {
            PropertyChanged -= OnPagePropertyChanged;
        }
    }
}
