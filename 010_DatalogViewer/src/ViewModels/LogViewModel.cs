/*
 * A view model for a single log: Comparing is always false, and the constructor resolves the user
 * database and creates a one-slot DataSet but does not fill it.
 */
using Pritatia.Efi;
using Pritatia.Efi.Datalog.Charts;
using Pritatia.Efi.Datalog.Charts.Preferences;
using Pritatia.Efi.Database;
using Pritatia.Efi.Logging;
using Pritatia.Efi.Resources;
using Prism.Ioc;
using Prism.Mvvm;


namespace DatalogViewer.ViewModels
{
    public class LogViewModel : BaseLogViewViewModel
    {
        public LogViewModel(PritatiaUUID logId, IContainerExtension container) :
           base(container)
        {
            IPreferenceService prefService = container.Resolve<IPreferenceService>();
            ICollectionPreferences collectionPrefs = prefService.GetCollectionService(LastCollection);

            // Readers such as ZeroFilterChannelViewViewModel skip null entries, so an unfilled
            // slot adds no channels.
            DataSet = new ChartData[1];
            _userDb = container.Resolve<PritatiaUserDb>();
        }


        PritatiaUserDb _userDb;

        public override ChartData[] DataSet { get; protected set; }
        public override bool Comparing { get { return false; } }
    }






}
