/*
 * View model contract: locate an ancestor by type, and end.
 */
namespace Pritatia.Efi.Apps
{
    public interface IPritatiaViewModel
    {
        TParentViewModelType GetParent<TParentViewModelType>();
        void End();
    }
}
