/*
 * Describes a dialog through members whose names and signatures match those of a WPF Window, so a
 * Window subclass can implement it without extra code.
 */
using System;
using System.Windows;

namespace Pritatia.Efi.Shell.Dialogs
{
    public interface IDialogView
    {
        #region Properties
        object DataContext { get; set; }
        System.Nullable<bool> DialogResult { get; set; }
        Window Owner { get; set; }
        #endregion

        #region Methods
        void Close();
        System.Nullable<bool> ShowDialog();
        void Show();
        bool Focus();
        #endregion

        #region Events
        event EventHandler Closed;

        #endregion
    }
}
