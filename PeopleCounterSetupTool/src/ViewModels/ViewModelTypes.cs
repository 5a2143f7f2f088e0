namespace PeopleCounterSetupTool.ViewModels
{
    /// <summary>
    /// A view model the model refreshes through PeopleCounterModelMain.UpdateViewModels.
    /// </summary>
    public interface IViewModelBase
    {
        void RefreshViewModel();
    }

    /// <summary>
    /// A unit's lens as VirtualBlackfinViewModel reports it.
    /// </summary>
    public enum LensAngle { Twenty, Forty, Fifty, Sixty, Ninety, Unknown }
}
