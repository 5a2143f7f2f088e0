using System;
using System.Text.RegularExpressions;

namespace PeopleCounterModel
{
    /// <summary>
    /// Class used to build an operand for use by the counter logic script stack
    /// </summary>
    internal class CounterScriptOperand
    {
        #region Member Fields
        /// <summary>
        /// The regular expression pattern for matching counter script operand strings
        /// </summary>
        internal static readonly string OPERAND_REGEX_MATCH = @"^L[0-9]+$|^E[0-9]+$|^C[0-9]+$|^G$";
        #endregion

        #region Private Attributes

        /// <summary>
        /// Enum defining the available operand types
        /// </summary>
        internal enum OP
        {
            /// <summary>
            /// The code line operand type
            /// </summary>
            L,

            /// <summary>
            /// The external input operand type
            /// </summary>
            E,

            /// <summary>
            /// The counter operand type
            /// </summary>
            C,

            /// <summary>
            /// The global input operand type
            /// </summary>
            G
        }

        #endregion

        #region Accessor Methods

        /// <summary>
        /// Gets or sets the type of operand this class represents
        /// </summary>
        internal OP OperandType { get; set; }

        /// <summary>
        /// Gets or sets the operand index (Only applies to non-global operands)
        /// </summary>
        internal int OperandIndex { get; set; }

        #endregion

        #region Static Methods

        /// <summary>
        /// Creates a counter script operand from a string representation of the operand
        /// </summary>
        /// <param name="opString">A string representing a program logic operand</param>
        /// <returns>A <see cref="CounterScriptOperand">CounterScriptOperator</see> class instance if the string is
        /// able to be parsed into a valid operator, null otherwise. This function does not alter
        /// the internal state of any counter script operand or counter model instance</returns>
        internal static CounterScriptOperand CreateOperandFromString(string opString)
        {
            // Check input
            if (string.IsNullOrEmpty(opString))
            {
                // Null or empty text is rejected with an exception, while text that is well formed
                // but not an operand returns null below.
                throw new ArgumentException("opString can not be null or empty", "opString");
            }
            // Only a string made entirely of white space reaches this check, since null and empty
            // have already thrown.
            if (string.IsNullOrWhiteSpace(opString))
            {
                throw new ArgumentException("opString can not be null or white space", "opString");
            }

            // Check to see if the passed string matches the operand regex
            if (!Regex.IsMatch(opString, OPERAND_REGEX_MATCH))
            {
                // A null result lets the caller try the same token as an operator instead, which
                // is how the script parser tells the two apart.
                return null;
            }

            // Create the counter script operator
            CounterScriptOperand operand = new CounterScriptOperand();

            // Figure out what operand this is
            if (opString.IndexOf('L') != -1)
            {
                // The regex has already fixed the letter to the first character, so finding it
                // anywhere is enough to pick the type.
                operand.OperandType = OP.L;
            }
            else if (opString.IndexOf('E') != -1)
            {
                operand.OperandType = OP.E;
            }
            else if (opString.IndexOf('C') != -1)
            {
                operand.OperandType = OP.C;
            }
            else if (opString.IndexOf('G') != -1)
            {
                operand.OperandType = OP.G;
            }
            else
            {
                // The regex admits only L, E, C or G, so this branch cannot be reached with input
                // that passed the match.
                throw new InvalidOperationException("CreateOperandFromString: Invalid operand");
            }

            // Anything but global operands will have a numeric index to parse out
            if (operand.OperandType != OP.G)
            {
                // Remove the 'L', 'E', 'C' character from the string. int.Parse will return number representation of the string, 
                // totally safe because we checked that the string can be parsed before constrution the class instance
                operand.OperandIndex = int.Parse(opString.Substring(1));
            }

            // An index too large for an int still matches the digit pattern, and int.Parse throws
            // an OverflowException for it rather than returning null.
            return operand;
        }
        #endregion

        #region Class Constructor

        /// <summary>
        /// Creates an instance of counter script operand
        /// </summary>
        internal CounterScriptOperand()
        {
            // A global operand keeps index 0, so every G compares equal to every other G in Equals
            // and has the same hash.
            OperandIndex = 0;
        }
        #endregion

        #region Function Overrides

        /// <summary>
        /// Overrides the the ToString method to display the class state as readable string
        /// </summary>
        /// <returns>The string with a unique representation of the instance</returns>
        public override string ToString()
        {
            // Check some things first
            if (OperandType == OP.G)
            {
                return OperandType.ToString();
            }
            else
            {
                // The output is the same form the regex accepts, so parsing it again gives an
                // equal operand, for example L3 gives back type L with index 3.
                return OperandType.ToString() + OperandIndex.ToString();
            }
        }

        /// <summary>
        /// Produces the text shown to users, for example "Line 3" or "Counter 12". A global operand
        /// produces an empty string.
        /// </summary>
        internal string FriendlyString()
        {
            string result = string.Empty;

            switch (OperandType)
            {
                case OP.C:
                    result = "Counter";
                    break;
                case OP.E:
                    result = "External";
                    break;
                case OP.G:
                    result = string.Empty;
                    break;
                case OP.L:
                    result = "Line";
                    break;
            }

            if (OperandType != OP.G)
            {
                // Global operands are left without a number, so they print as an empty string
                // rather than as " 0".
                result = result + " " + OperandIndex.ToString();
            }

            return result;
        }

        /// <summary>
        /// Overrides the default Equals(object) function
        /// </summary>
        /// <param name="obj">The obj to check equality against</param>
        /// <returns>True if the instances are equal to each other, false otherwise</returns>
        public override bool Equals(object obj)
        {
            // Check some things first
            if (obj == null)
            {
                return false;
            }
            CounterScriptOperand op = obj as CounterScriptOperand;
            if (op == null)
            {
                return false;
            }

            // Check equality on the operand type and the operand index
            return ((op.OperandType == this.OperandType) && (op.OperandIndex == this.OperandIndex));
        }

        /// <summary>
        /// Overrides the default GetHashCode() functionality
        /// </summary>
        /// <returns>An integer representing a unique identifier for the instance</returns>
        public override int GetHashCode()
        {
            // The XOR can give the same hash to different operands, for example L1 and E0, which
            // is allowed because Equals still tells them apart.
            return this.OperandType.GetHashCode() ^ this.OperandIndex.GetHashCode();
        }
        #endregion
    }
}
