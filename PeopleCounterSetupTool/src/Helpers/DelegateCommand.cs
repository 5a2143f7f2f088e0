/*
 * Adapts two delegates to ICommand: Execute calls the action, and CanExecute calls the predicate.
 * CanExecute raises CanExecuteChanged whenever the answer differs from the one it last returned.
 */
using System;
using System.Windows.Input;

namespace PeopleCounterSetupTool.Helpers
{
    public class DelegateCommand : ICommand
    {
        private Func<object, bool> canExecute;
        private Action<object> executeAction;
        /// <summary>
        /// Starts false, so the first CanExecute call that returns true raises CanExecuteChanged.
        /// </summary>
        private bool canExecuteCache;

        public DelegateCommand(Action<object> executeAction, Func<object, bool> canExecute)
        {
            this.executeAction = executeAction;
            this.canExecute = canExecute;
        }

        #region ICommand Members
        public bool CanExecute(object parameter)
        {
            bool temp = canExecute(parameter);

            if (canExecuteCache != temp)
            {
                // The cache is updated before the event is raised. A listener that queries
                // CanExecute again from its handler therefore sees no change and raises nothing
                // further.
                canExecuteCache = temp;

                if (ce != null)
                {
                    ce(this, new EventArgs());
                }
            }

            return this.canExecuteCache;
        }

        private EventHandler ce;

        public event EventHandler CanExecuteChanged
        {
            add { this.ce += value; }
            remove { this.ce -= value; }
        }

        public void Execute(object parameter)
        {
            executeAction(parameter);
        }
        #endregion //ICommand Members
    }
}
