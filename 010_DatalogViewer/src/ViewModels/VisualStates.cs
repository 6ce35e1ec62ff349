/*
 * Enums naming the visual states of the shell, welcome and About views, one member per state name.
 */
namespace DatalogViewer.ViewModels
{
    public enum ShellVisualStates
    {
        WelcomeState,
        SingleLogState,
        ComparisonState
    }

    public enum WelcomeVisualStates
    {
        WaitForFileState
    }

    public enum AboutVisualStates
    {
        UnknownState,
        DiscoveringState,
        UpdateAvailableState,
        UpdatingState,
        RestartRequiredState,
        UpdateErrorState
    }
}
