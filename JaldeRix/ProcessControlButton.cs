/*
 * Holds a button's text and an action: Clicked raises ProcessControlButtonEvent and reports
 * whether anything was subscribed to it.
 */
namespace JaldeRix
{
    public class ProcessControlButton
    {
        public delegate void ProcessControlButtonClicked();
        public string ButtonText { get; set; }
        public event ProcessControlButtonClicked ProcessControlButtonEvent;

        /// <summary>
        /// Starts false; nothing in this class reads it.
        /// </summary>
        public bool CloseOnClick { get; set; }

        /// <summary>
        /// Returns false when there is no subscriber, and true after the event has been raised.
        /// </summary>
        public bool Clicked()
        {
            if(ProcessControlButtonEvent != null)
            {
                ProcessControlButtonEvent();
                return true;
            }
            return false;
        }

        public ProcessControlButton()
        {
            CloseOnClick = false;
        }
    }
}
