/*
 * Observable pair of update stage and completion amount; each setter raises a property change only
 * when the value really changes.
 */
using Pritatia.Efi.Apps;

namespace Pritatia.Efi.App
{
    public class UpdateStatus : BaseModel
    {

        private UpdateStages _stage;
        private int _completed;

        /// <summary>
        /// Sets the fields directly, so building a status raises no change notifications.
        /// </summary>
        public UpdateStatus(UpdateStages stage, int progress)
        {
            _stage = stage;
            _completed = progress;
        }
        public UpdateStages Stage
        {
            get => _stage;
            set
            {
                if (_stage != value)
                {
                    _stage = value;
                    RaisePropertyChanged(nameof(Stage));
                }
            }
        }
        public int Completed
        {
            get => _completed;
            set
            {
                if (_completed != value)
                {
                    _completed = value;
                    RaisePropertyChanged(nameof(Completed));
                }
            }
        }
        
        /// <summary>
        /// Gives e.g. "Downloading:40"; a stage that has aliases may print under another of its
        /// names.
        /// </summary>
        public override string ToString()
        {
            return $"{_stage}:{_completed}";
        }
    }
}
