/*
 * Holds the chart data for an information dialog; Ok marks the result as selected before closing.
 */
using Pritatia.Efi.Datalog.Charts;


namespace DatalogViewer.Dialog.ViewModels
{
    public class ScatterViewModel : PritatiaDialogViewModel<bool>
    {
        public ScatterViewModel(ChartData data) : base(DialogTypes.Infomation, "Pritatia Performance Products")
        {
            this.Datalog = data;
        }
        public ChartData Datalog { get; set; }


        protected override void Ok()
        {
            Selected = true;
            base.Ok();
        }
    }
}
