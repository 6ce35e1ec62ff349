/*
 * Abstract view model that keeps a link to the view model that created it, so a nested view model
 * can find an ancestor by type.
 */
namespace Pritatia.Efi.Apps
{
    public abstract class BaseViewModel : BaseModel, IPritatiaViewModel
    {
        /// <summary>
        /// Starts at the parent, not at this object, and returns the nearest match, or the type's
        /// default when the chain ends without one.
        /// </summary>
        public TParentViewModelType GetParent<TParentViewModelType>()
        {
            BaseViewModel parent = this._parent;
            while (parent != null)
            {
                if (parent is TParentViewModelType)
                {
                    return (TParentViewModelType)(object)parent;
                }

                parent = parent._parent;
            }

            return default(TParentViewModelType);


        }

        private BaseViewModel _parent;


        public BaseViewModel(BaseViewModel parent)
        {
            _parent = parent;
        }


        public abstract void End();
    }
}
