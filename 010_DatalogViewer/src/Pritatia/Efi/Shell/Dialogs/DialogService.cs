/*
 * Maps view model types to window types and opens the registered window for a given view model.
 * The model becomes the window's DataContext, and the service's window becomes its owner once that
 * window is loaded. A view model implementing IDialogRequestClose can close its window: Show
 * closes a modeless window on the event, and ShowDialog sets DialogResult from it, which ends the
 * modal loop with that value. Register must come before Show or ShowDialog for that view model
 * type.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Pritatia.Efi.Shell.Dialogs
{
    /// <summary>
    /// Raised by a dialog view model to close its view with the given result.
    /// </summary>
    public interface IDialogRequestClose
    {
        event Action<bool> CloseRequested;
    }

    public interface IDialogService
    {
        void Register<TViewModel, TView>() where TView : IDialogView;
        IDialogView Show<TViewModel>(TViewModel viewModel);
        bool? ShowDialog<TViewModel>(TViewModel viewModel);
    }

    /// <summary>
    /// Opens the view registered for a view model type, owned by the given window.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly Window _owner;
        private readonly Dictionary<Type, Type> _mappings = new Dictionary<Type, Type>();

        public DialogService(Window owner)
        {
            _owner = owner;
        }

        public void Register<TViewModel, TView>() where TView : IDialogView
        {
            _mappings[typeof(TViewModel)] = typeof(TView);
        }

        private IDialogView CreateView(object viewModel)
        {
            // Looks up the runtime type of the view model, so a subclass needs its own
            // registration. An unregistered type throws KeyNotFoundException, and a null model
            // throws NullReferenceException.
            var view = (IDialogView)Activator.CreateInstance(_mappings[viewModel.GetType()]);
            view.DataContext = viewModel;
            if (_owner != null && _owner.IsLoaded)
            {
                view.Owner = _owner;
            }
            return view;
        }

        public IDialogView Show<TViewModel>(TViewModel viewModel)
        {
            var view = CreateView(viewModel);
            if (viewModel is IDialogRequestClose request)
            {
                Action<bool> close = r => view.Close();
                request.CloseRequested += close;
                // Unsubscribes on close so the view model no longer holds the closed window.
                view.Closed += (s, e) => request.CloseRequested -= close;
            }
            view.Show();
            return view;
        }

        public bool? ShowDialog<TViewModel>(TViewModel viewModel)
        {
            var view = CreateView(viewModel);
            Action<bool> close = r => view.DialogResult = r;
            var request = viewModel as IDialogRequestClose;
            if (request != null) request.CloseRequested += close;
            try
            {
                return view.ShowDialog();
            }
            finally
            {
                if (request != null) request.CloseRequested -= close;
            }
        }
    }
}
