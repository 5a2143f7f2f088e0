namespace PeopleCounterSetupTool.ViewModels
{
    using PeopleCounterSetupTool.Validators;

    public abstract class AddCounterViewModelBase : PeopleCounterViewModelBase
    {
        #region Delegates

        //! \brief Delegate prototype for callback when the program has been completed
        //! \param pass indicating success of failure of the program
        public delegate void ProgramComplete(bool pass);

        //! \brief Delegate prototype for callback when the ongoing progress has been updated
        //! \param progress percentage value of progress
        public delegate void ProgramProgress(int progress);

        #endregion

        #region Events

        public event ProgramComplete ProgramCompleteEvent;
        public event ProgramProgress ProgramProgressEvent;

        #endregion

        #region Properties

        public bool OKEnabled 
        { 
            get
            {
                return IsFormValid();
            }
        }

        //! \brief Counter name binded to the view
        public string CounterName
        {
            get
            {
                return m_counterName;
            }
            set
            {
                string result = string.Empty;

                m_counterName = value;

                // The raw value is stored first so a failed validation still leaves what the user
                // typed; result only replaces it when validation passes.
                if(ValidateCounterName("CounterName", "Value must not be empty and must be less than 23 characters", m_counterName, out result, false))
                {
                    m_counterName = result;
                }

                // OKEnabled is computed from FailedValidationRules, so it must be re-notified
                // after every name change.
                NotifyPropertyChanged("OKEnabled");
            }
        }

        //! \brief Store counter name
        protected string m_counterName = string.Empty;

        #endregion

        #region Constructors

        internal AddCounterViewModelBase(PeopleCounterModel.PeopleCounterModelMain model, PeopleCounterViewModelBase.DisplayDialogHandler handler)
            : base(model, handler)
        {
            this.InitViewModel();
        }

        #endregion

        #region methods

        //! \brief Initialize the view model for display
        //! \param Doesn't accept any params
        public virtual void InitViewModel()
        {
            base.FailedValidationRules.Clear();

            this.m_counterName = string.Empty;
            
            // A null property name tells WPF bindings that every property has changed.
            base.NotifyPropertyChanged(null);
        }

        protected virtual bool IsFormValid()
        {
            if (base.FailedValidationRules.Count > 0)
                return false;

            return true;
        }

        //! \brief Called to validate a change in the counter name
        //! \param propertyName name of the property being changed
        //! \param message Message to show when validation fails
        //! \param valIn new desired value
        //! \param valOut outparam of value to use
        protected bool ValidateCounterName(string propertyName, string message, string valIn, out string valOut, bool getting)
        {
            valOut = string.Empty;

            // The name must be non-blank, at most 23 characters, and accepted by the current
            // group's IsCounterNameValid; the getting flag is passed through to that check.
            bool passedValidation = base.ValidateProperty(propertyName, message, () =>
                {
                    if (string.IsNullOrEmpty(valIn))
                        return false;

                    if (string.IsNullOrWhiteSpace(valIn))
                        return false;

                    if (valIn.Length > 23)
                        return false;

                    if (this.Model.CurrentVirtualBlackfinGroup.IsCounterNameValid(valIn, getting) != PeopleCounterModel.VirtualBlackfinGroup.VALID_COUNTER_NAME.VALID)
                        return false;
                    
                    return true;
                });

            if (passedValidation)
            {
                valOut = valIn;
            }
            
            return passedValidation;
        }

        /// <summary>
        /// Both notifiers skip the raise when nobody has subscribed, so they are safe to call
        /// before the view attaches.
        /// </summary>
        internal void ProgramCompleted(bool pass)
        {
            if (this.ProgramCompleteEvent != null)
            {
                this.ProgramCompleteEvent(pass);
            }
        }

        internal void ProgramProcessUpdate(int progress)
        {
            if (this.ProgramProgressEvent != null)
            {
                this.ProgramProgressEvent(progress);
            }
        }

        /// <summary>
        /// Returns the first BASIC_LINE counter whose script contains a count line (L) operand with
        /// this line index, or null if none does.
        /// </summary>
        protected PeopleCounterModel.IndividualCounterModel GetAssociatedCounterModelBasicLine(int index)
        {
            PeopleCounterModel.IndividualCounterModel counterModel = null;
            
            foreach (PeopleCounterModel.IndividualCounterModel counter in this.Model.CurrentVirtualBlackfinGroup.Counters.Counters)
            {
                if (counter.CounterType == PeopleCounterModel.AvailableCounterTypes.BASIC_LINE)
                {
                    if (counter.CounterScript.ContainsOperand(
                        new PeopleCounterModel.CounterScriptOperand
                        {
                            OperandType = PeopleCounterModel.CounterScriptOperand.OP.L,
                            OperandIndex = index
                        }))
                    {
                        counterModel = counter;
                        break;
                    }
                }
            }

            return counterModel;
        }
        #endregion
    }
}
