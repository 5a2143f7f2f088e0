using System.Collections.Generic;
using System.Linq;

namespace PeopleCounterModel
{
    /// <summary>
    /// Internal class used to organize parsed sum counters
    /// </summary>
    internal class SumCounterParserInfo
    {
        #region Internal Nested Types
        /// <summary>
        /// Internal represenation of a simple counter and addition or subtraction operator
        /// </summary>
        internal class CounterGroup
        {
            /// <summary>
            /// Gets or sets the <see cref="IndividualCounterModel">IndividualCounterModel</see> representing the counter in the expression
            /// </summary>
            internal IndividualCounterModel CounterModel { get; set; }

            /// <summary>
            /// Gets or sets a flag indicating if the model is subtracted from another counter model
            /// </summary>
            /// <remarks>if this flag is false, it is added to another counter model</remarks>
            internal bool Subtraction { get; set; }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the name of the counter
        /// </summary>
        internal string CounterName { get; set; }

        /// <summary>
        /// Gets or sets the ordered list of counter models and operators defining the sum counter
        /// </summary>
        internal List<CounterGroup> CounterList { get; set; }

        #endregion

        #region Class Constructor

        /// <summary>
        /// Internal class
        /// </summary>
        internal SumCounterParserInfo()
        {
            // The counter list starts empty and keeps the order of the terms. The name starts
            // empty rather than null.
            CounterList = new List<CounterGroup>();
            CounterName = string.Empty;
        }
        #endregion
    }
}
