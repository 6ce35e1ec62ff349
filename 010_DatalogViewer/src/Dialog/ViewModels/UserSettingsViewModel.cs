/*
 * Settings page for the user's name and e-mail, kept in application settings and loaded only when
 * the application already has a non-default active tuner id. Committing writes both values and
 * refreshes the shell's status bar. If no values were loaded, it first assigns a new tuner id.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Text.RegularExpressions;
using Pritatia.Efi;
using Pritatia.Efi.Apps;
using Pritatia.Efi.Logging;
using Pritatia.Efi.UserSettings;
using Prism.Ioc;

namespace DatalogViewer.Dialog.ViewModels
{
    public class UserSettingsViewModel : BaseAppSettingsViewModel
    {
        private string _name;
        private string _eMail;
        PritatiaUUID _activeTuner = Pritatia.Efi.Database.Objects.Tuner.DefaultId;
        /// <summary>
        /// Stays true when no non-default tuner was active at construction; CommitChanges then
        /// creates a new tuner id.
        /// </summary>
        private bool _uninitialized = true;

        public UserSettingsViewModel(IContainerExtension container, AppSettingsViewModel settingsVm) : base(container, settingsVm)
        {
            if (Application.Current is IPritatiaApplication application && application.ActiveTunerId != Pritatia.Efi.Database.Objects.Tuner.DefaultId)
            {
                var settings = container.Resolve<ISettings>();
                _name = settings.Get("tmpTunerName", String.Empty);
                _eMail = settings.Get("tmpTunerEMail", "foo@bar.com");
                _uninitialized = false;
            }
        }

        public override string Title => "User Information";

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string eMail
        {
            get => _eMail;
            set
            {
                // Non-empty values that fail validation are rejected by throwing, leaving the
                // stored value unchanged; blank values are accepted.
                if (!IsValidEMail(value) && !String.IsNullOrEmpty(value.Trim()))
                    throw new Exception("Error");

                SetProperty(ref _eMail, value);
            }
        }

        private bool IsValidEMail(string email)
        {
            if (String.IsNullOrEmpty(email))
                return false;

            // Requires a local part of at least two characters that starts with a letter, exactly
            // one @, and a domain that ends in a dot followed by at least two letters, so a
            // one-letter local part fails.
            return Regex.IsMatch(email, @"^[a-zA-Z][\w\.-]*[a-zA-Z0-9]@[a-zA-Z0-9][\w\.-]*[a-zA-Z0-9]\.[a-zA-Z][a-zA-Z\.]*[a-zA-Z]$");
        }

        internal override bool CanSave()
        {
            // A dirty page needs a valid address, so a blank e-mail that the setter accepted still
            // blocks saving.
            return Dirty
                ? IsValidEMail(_eMail)
                : base.CanSave();
        }

        public override void CommitChanges()
        {          
            var settings = Container.Resolve<ISettings>();
                
            if (_uninitialized)
            {
                var w = PritatiaUUID.New();

                if (Application.Current is IPritatiaApplication application)
                {
                    application.ActiveTunerId = w;
                }
            }
            
            settings.Set("tmpTunerName", _name);
            settings.Set("tmpTunerEMail", _eMail);

            // The status bar is refreshed only when the main window is bound to the shell view
            // model.
            if (Application.Current.MainWindow.DataContext is DatalogViewer.ViewModels.ApplicationShellViewModel applicationVm)
                applicationVm.RefreshStatusBarItems();
        }

    }
}
