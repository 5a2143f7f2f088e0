/*
 * Wraps a counter model for display, exposing its name, index, a one-letter type icon and a text
 * colour. The constructor rejects a null model, so the getters' null fallbacks do not come into
 * play for instances made through it. The colour and icon are worked out from the counter type
 * and, for basic line counters, from the line index in the counter's script.
 */
using PeopleCounterModel;
using System;
using System.Windows.Media;

namespace PeopleCounterSetupTool.ViewModels
{
    public class IndividualCounterViewModel : ViewModelBase
    {
        #region Fields

        private readonly IndividualCounterModel m_model;

        #endregion

        #region Constructor

        internal IndividualCounterViewModel(IndividualCounterModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model", "model can not be null");
            }

            m_model = model;
        }
	
        #endregion

        #region Properties

        internal IndividualCounterModel Model
        {
            get
            {
                return this.m_model;
            }
        }


        public string CounterName
        {
            get
            {
                if (m_model != null)
                {
                    return m_model.CounterName;
                }
                return string.Empty;
            }
        }

        public UInt16 CounterIndex
        {
            get
            {
                if (m_model != null)
                {
                    return m_model.CounterIndex;
                }
                return 0;
            }
        }

        public SolidColorBrush TextColour
        {
            get
            {
                if (Model != null && Model.CounterType == AvailableCounterTypes.BASIC_LINE)
                {
                    int indx = 0;
                    // Uses the first L operand of the first stack; basic line counters are
                    // expected to have one.
                    indx = Model.CounterScript.GetAllStacks()[0].GetOperandsByType(CounterScriptOperand.OP.L)[0].OperandIndex;

                    // Line index 2 or 10 gets the "Pritara White" brush; for example index 5 falls
                    // through to "Pritara Black", as do all non-basic counters.
                    if (indx == 2 || indx == 10)
                    {
                        return App.Current.Resources["Pritara White"] as SolidColorBrush;
                    }
                }
                return App.Current.Resources["Pritara Black"] as SolidColorBrush;
            }
        }

        public string TempIcon
        {
            get
            {
                if (Model != null)
                {
                    // Maps each counter type to a single character; any type not listed gives an
                    // empty string.
                    switch (Model.CounterType)
                    {
                        case AvailableCounterTypes.BASIC_LINE:
                            return "B";
                        case AvailableCounterTypes.ALTERNATIVE:
                            return "A";
                        case AvailableCounterTypes.SEQUENTIAL:
                            return "S";
                        case AvailableCounterTypes.BASIC_EXTERNAL:
                            return "E";
                        case AvailableCounterTypes.SUMMATION:
                            return "=";
                        case AvailableCounterTypes.CUSTOM:
                            return "C";
                    }
                }
                return "";
            }
        }

        #endregion Properties
    }
}
