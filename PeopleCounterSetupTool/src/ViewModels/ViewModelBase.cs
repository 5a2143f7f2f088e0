/*
 * Base view model that records per-property validation failures, reports them through
 * IDataErrorInfo, and raises property change notifications. The range helpers parse text into a
 * short or ushort and pass a rule to ValidateProperty, which adds or removes the property's
 * message in the shared dictionary. The indexer and IsValid read that same dictionary. Subscribers
 * live in one delegate field that is updated without locks, and NotifyPropertyChanged invokes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace PeopleCounterSetupTool.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDataErrorInfo, IViewModelBase
    {
        #region Members
        /// <summary>
        /// Maps a property name to its failure message; an entry exists only while that property's
        /// latest validation failed.
        /// </summary>
        protected readonly Dictionary<string, string> FailedValidationRules;
        private PropertyChangedEventHandler propertyChangedHandler;
        #endregion

        #region Properties
        public bool IsValid
        {
            get { return FailedValidationRules.Count == 0; }
        }

        public string Error
        {
            // There is no object-level error here; errors are reported only per property through
            // the indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get 
            {
                // Null tells the binding engine this property currently has no error.
                return FailedValidationRules.ContainsKey(columnName) ? FailedValidationRules[columnName] : null;
            }
        }
        #endregion

        #region Methods

        #region Constructors
        public ViewModelBase()
        {
            FailedValidationRules = new Dictionary<string, string>();
        }
        #endregion

        #region Validation Methods
            /// <summary>
            /// Example with min 0 and max 200: "250" parses but is out of range, so the message is
            /// recorded, the result is false and valOut stays 0. "150" returns true with valOut
            /// 150. Text that is not a number, or does not fit in Int16, fails TryParse.
            /// </summary>
            public bool ValidatePropertyMinMaxInclusiveShort(string propertyName, string message, string valIn, Int16 min, Int16 max, out Int16 valOut)
            {
                Int16 shortValue = 0;
                valOut = 0;
                bool retVal = ValidateProperty(propertyName, message,
                delegate()
                {
                    // The delegate captures shortValue, so the parsed value is still readable
                    // after ValidateProperty returns.
                    if (Int16.TryParse(valIn, out shortValue) && (shortValue >= min && shortValue <= max))
                    {
                        return true;
                    }
                    return false;
                }
                );
                if (retVal)
                {
                    valOut = shortValue;
                }
                return retVal;
            }

            /// <summary>
            /// Unsigned counterpart of the short helper; text such as "-1" fails UInt16.TryParse
            /// and counts as a failure.
            /// </summary>
            public bool ValidatePropertyMinMaxInclusiveUShort(string propertyName, string message, string valIn, UInt16 min, UInt16 max, out UInt16 valOut)
            {
                UInt16 shortValue = 0;
                valOut = 0;
                bool retVal = ValidateProperty(propertyName, message,
                delegate()
                {
                    if (UInt16.TryParse(valIn, out shortValue) && (shortValue >= min && shortValue <= max))
                    {
                        return true;
                    }
                    return false;
                }
                );
                if (retVal)
                {
                    valOut = shortValue;
                }
                return retVal;
            }

            /// <summary>
            /// Runs the rule once. On failure it records the message and returns false; on success
            /// it clears any earlier failure for the property and returns true.
            /// </summary>
            protected virtual bool ValidateProperty(string propertyName, string message, Func<bool> validationRule)
            {
                if (!validationRule())
                {
                    // If the property already has a message, the existing one is kept and the new
                    // message is ignored.
                    if (!FailedValidationRules.ContainsKey(propertyName))
                    {
                        FailedValidationRules.Add(propertyName, message);
                    }
                    return false;
                }
                if (FailedValidationRules.ContainsKey(propertyName))
                {
                    FailedValidationRules.Remove(propertyName);
                }
                return true;
            }
        #endregion

        #region PropertyChanged
            protected bool IsPropertyValid(string propertyName)
            {
                return !FailedValidationRules.ContainsKey(propertyName);
            }

            public event PropertyChangedEventHandler PropertyChanged
            {
                add
                {
                    // Compare-and-swap loop: it builds a combined delegate from a snapshot and
                    // installs it only if the field still holds that snapshot, otherwise it
                    // retries. This keeps concurrent subscriptions from overwriting each other.
                    PropertyChangedEventHandler handler = propertyChangedHandler,
                    changedHandler;
                    do
                    {
                        changedHandler = handler;
                        PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Combine(changedHandler, value);
                        handler = System.Threading.Interlocked.CompareExchange(ref propertyChangedHandler, newHandler, changedHandler);
                    } while (handler != changedHandler);
                }

                remove
                {
                    PropertyChangedEventHandler handler = propertyChangedHandler,
                    changedHandler;
                    do
                    {
                        changedHandler = handler;
                        // Same retry loop as add, using Delegate.Remove so a concurrent change is
                        // not lost.
                        PropertyChangedEventHandler newHandler = (PropertyChangedEventHandler)Delegate.Remove(changedHandler, value);
                        handler = System.Threading.Interlocked.CompareExchange(ref propertyChangedHandler, newHandler, changedHandler);
                    } while (handler != changedHandler);
                }
            }

            protected virtual void NotifyPropertyChanged(String info)
            {
                // With no subscribers the notification is skipped.
                if (propertyChangedHandler != null)
                {
                    propertyChangedHandler(this, new PropertyChangedEventArgs(info));
                }
            }
        #endregion

        #region RefreshViewModel
        /// <summary>
        /// Refresh the ViewModel with the current properties. 
        /// NOTE: This method should only cause a Notification of Properties that the View might be bound to.
        /// IE: Properties that are affected by external events (ie not tied to the UI)
        /// </summary>
        public virtual void RefreshViewModel()
        {
            // A null property name in PropertyChangedEventArgs signals that every property of the
            // object may have changed, so all bindings re-read.
            NotifyPropertyChanged(null);
        }
        #endregion

        #endregion  
    }
}
