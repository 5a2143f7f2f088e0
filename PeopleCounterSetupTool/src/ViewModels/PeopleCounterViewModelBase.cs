using System.Windows;

namespace PeopleCounterSetupTool.ViewModels
{
    /// <summary>
    /// Base for the counter dialogs; holds the shared model and routes user messages to the view
    /// through DisplayDialogEvent.
    /// </summary>
    public class PeopleCounterViewModelBase : ViewModelBase
    {
        #region Properties

        private readonly PeopleCounterModel.PeopleCounterModelMain model;

        //! \brief Event raised when a message is shown to the user
        public event DisplayDialogHandler DisplayDialogEvent;

        #endregion

        #region Delegates

        //! \brief Delegate prototype response to a MessageBoxResult window being closed
        //! \param MessageBoxResult r Value sent in response to continue button being pressed
        public delegate void DialogClosedHandler(object sender, MessageBoxResult r);

        public delegate void DisplayDialogHandler(string message, MessageBoxButton buttons, bool error, DialogClosedHandler h);

        #endregion

        #region Methods

        internal void ShowMessageBox(string message, MessageBoxButton buttons, bool error, DialogClosedHandler h)
        {
            // DisplayDialogEvent is invoked without a null check, so a view model built with a
            // null handler throws here on the first message.
            this.DisplayDialogEvent(message, buttons, error, h);
        }

        internal void ShowMessageBox(string message)
        {
            this.DisplayDialogEvent(message, MessageBoxButton.OK, false, null);
        }

        internal PeopleCounterModel.PeopleCounterModelMain Model
        {
            get
            {
                return model;
            }
        }

        internal PeopleCounterViewModelBase(PeopleCounterModel.PeopleCounterModelMain model, PeopleCounterViewModelBase.DisplayDialogHandler handler)
        {
            this.model = model;
            // Registering with the model lets Model.UpdateViewModels reach this view model after a
            // successful flash write.
            model.AddViewModel(this);
            this.DisplayDialogEvent += handler;
        }

        #endregion
    }
}
