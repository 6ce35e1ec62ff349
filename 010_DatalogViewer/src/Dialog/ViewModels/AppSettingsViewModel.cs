/*
 * Hosts the settings dialog as a list of four pages, each built with the container and this view
 * model, and commits them together when Ok is chosen. Ok commits dirty pages in order. It stops at
 * the first dirty page that cannot save and selects that page; otherwise it stores the selected
 * page index and closes. Closing the dialog disposes every page.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Pritatia.Efi.UserSettings;

namespace DatalogViewer.Dialog.ViewModels
{
    public class AppSettingsViewModel : BindableBase, IDialogAware
    {
        private IContainerExtension _container;
        private int _selectedIndex;
        private const string SelectedIndexKey = "diaStngsSelInd";

        public DelegateCommand OkCommand { get; }

        public ObservableCollection<BaseAppSettingsViewModel> SettingsPages { get; set; }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        public AppSettingsViewModel(IContainerExtension container)
        {
            _container = container;
            // The Ok command is enabled only while every page, dirty or not, reports CanSave.
            OkCommand = new DelegateCommand(OnOk, CanSaveAll);

            SettingsPages = new ObservableCollection<BaseAppSettingsViewModel>()
            {
                new GlobalSettingsViewModel(container,this),
                new ChartSettingsViewModel(container,this),
                new UserSettingsViewModel(container,this),
                new ProductSettingsViewModel(container,this)
            };

            var settings = container.Resolve<ISettings>();
            if (settings != null)
            {
                // The last selected page is restored from settings, defaulting to the first page.
                _selectedIndex = settings.Get(SelectedIndexKey, 0);
            }
        }

        public event Action<IDialogResult> RequestClose;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            foreach (var page in SettingsPages)
            {
                if (page != null)
                {
                    page.Dispose();
                }
            }
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            Console.WriteLine(parameters);
        }

        public string Title => "Settings";

        private bool CanSaveAll()
        {
            return SettingsPages.All(p => p.CanSave());
        }

        private void OnOk()
        {
            var settingsChanged = false;
            foreach (var page in SettingsPages)
            {
                // For example, with Global and User both dirty and User unable to save, Global is
                // committed, SelectedIndex becomes 2, and the dialog stays open with Global's
                // changes already applied.
                if (page.Dirty)
                {
                    if (!page.CanSave())
                    {
                        SelectedIndex = SettingsPages.IndexOf(page);
                        return;
                    }

                    settingsChanged = true;
                    page.CommitChanges();
                }
            }

            var settings = _container.Resolve<ISettings>();
            // The page index is stored only when at least one page was committed.
            if (settings != null && settingsChanged)
            {
                settings.Set(SelectedIndexKey, _selectedIndex);
            }


            // Closing is requested with a null result.
            RequestClose?.Invoke(null);
        }

    }
}
