/*
 * Dialog view model that edits label/value pairs passed in as two comma-separated strings under
 * the keys "lk" and "vk". OnDialogOpened splits them into PropertyCollection. OnOk joins the
 * edited pairs back into the same two keys and closes the dialog with an OK result.
 */
using System.Collections.ObjectModel;
using Pritatia.Efi.Primitives.Dialogs;
using Prism.Ioc;
using Prism.Services.Dialogs;

namespace Pritatia.Efi.Controls.Dialogs
{
    public class SimpleInputViewModel : BaseDialogViewModel
    {
        public SimpleInputViewModel(IContainerExtension ioc)
            : base(ioc)
        {
        }

        public ObservableCollection<PropertyValuePair> PropertyCollection { get; set; }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            base.OnDialogOpened(parameters);

            PropertyCollection = new ObservableCollection<PropertyValuePair>();
            
            var labelKeys = parameters.GetValue<string>("lk");
            var valueKeys = parameters.GetValue<string>("vk");
            var ls = labelKeys.Split(',');
            var ever = valueKeys.Split(',');

            // Pairs are matched by position and the label list sets the count. For example, lk
            // "Name,Age" and vk "Bob,30" give (Name, Bob) and (Age, 30).
            for (var i = 0; i < ls.Length; i++)
            {
                PropertyCollection.Add(new PropertyValuePair(ls[i], ever[i]));
            }

            // PropertyCollection is an auto-property that raises no change notice itself, so
            // bindings learn of the new collection only here.
            RaisePropertyChanged("PropertyCollection");
        }

        public override void OnOk()
        {
            var d = new DialogParameters();

            var labelKeys = string.Empty;
            var valueKeys = string.Empty;
            foreach (var pair in PropertyCollection)
            {
                labelKeys += pair.Label + ",";
                valueKeys += pair.Value + ",";
            }

            // Each item appended a trailing separator, and this strips it before the strings are
            // returned.
            labelKeys = labelKeys.TrimEnd(',');
            valueKeys = valueKeys.TrimEnd(',');

            d.Add("lk", labelKeys);
            d.Add("vk", valueKeys);

            var result = new DialogResult(ButtonResult.OK, d);
            RaiseRequestClose(result);
        }
    }
}
