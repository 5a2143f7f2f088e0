using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PeopleCounterModel
{
    /// <summary>
    /// Class used to build an operator for use by the counter logic script stack
    /// </summary>
    internal class CounterScriptOperator
    {
        #region Member Attributes

        /// <summary>
        /// The regular expression pattern for matching counter script operand strings
        /// </summary>
        internal static readonly string OPERATOR_REGEX_MATCH = @"^\x26$|^\x7C$|^\x21$|^\x2A$|^\x2D$|^T$|^H$|^S$";
        #endregion

        #region Accessor Methods
        /// <summary>
        /// Gets or sets the operator type
        /// </summary>
        internal CounterScriptOperatorType Operator
        {
            get;
            set;
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Creates a counter script operator from a string representation of the operator
        /// </summary>
        /// <param name="opString">A string representing a program logic operator</param>
        /// <returns>A <see cref="CounterScriptOperator">CounterScriptOperator</see> class instance if the string is
        /// able to be parsed into a valid operator, null otherwise. This function does not alter
        /// the internal state of any counter script operator or counter model instance</returns>
        internal static CounterScriptOperator CreateOperatorFromString(string opString)
        {
            // Check input
            if (string.IsNullOrEmpty(opString))
            {
                // Null or empty text throws here, while well formed text that is not an operator
                // returns null below.
                throw new ArgumentException("opString can not be null or empty", "opString");
            }
            if (string.IsNullOrWhiteSpace(opString))
            {
                throw new ArgumentException("opString can not be null or white space", "opString");
            }

            // Check to see if the passed string matches the operator regex
            if (!Regex.IsMatch(opString, OPERATOR_REGEX_MATCH))
            {
                // The escapes \x26, \x7C, \x21, \x2A and \x2D are the characters &, |, !, * and -.
                // The pattern must list the same symbols as AllOperators, or the lookup below will
                // fail.
                return null;
            }

            // Creat the counter script operator
            CounterScriptOperator csop = new CounterScriptOperator();
            // The regex has already limited the symbol to a known one, so a match is found here as
            // long as the regex and the operator table agree.
            foreach (CounterScriptOperatorType type in CounterScriptOperatorType.AllOperators)
            {
                if (string.Equals(type.OperatorSymbol, opString))
                {
                    // The shared static instance is stored, not a copy, so comparing by reference
                    // in OperatorTypeCount works.
                    csop.Operator = type;
                    return csop;
                }
            }

            // If we get here then something bad happend
            return null;
        }
        
        #endregion

        #region Class Constructor

        /// <summary>
        /// Creates an instance of counter operator
        /// </summary>
        internal CounterScriptOperator()
        {
            // With a null Operator, ToString returns an empty string, but FriendlyString, Equals
            // and GetHashCode throw NullReferenceException.
            Operator = null;
        }
        #endregion

        #region Function Overrides

        /// <summary>
        /// Overrides the the ToString method to display the class state as readable string
        /// </summary>
        /// <returns>The string representing the operator properties</returns>
        public override string ToString()
        {
            if (Operator == null)
            {
                return string.Empty;
            }
            else
            {
                // Prints the bare symbol, for example "&" or "T", which is the form the script
                // parser reads.
                return Operator.ToString();
            }
        }

        internal string FriendlyString()
        {
            // Throws when no operator has been assigned.
            return Operator.FriendlyString();
        }

        /// <summary>
        /// Overrides the Equals(object) method that allows two instances to be compared
        /// by their properties instead of by their reference
        /// </summary>
        /// <param name="obj">The obj to compare the instance with</param>
        /// <returns>True if the two instances are equal, false otherwise</returns>
        public override bool Equals(object obj)
        {
            // Check some things first
            if (obj == null)
            {
                return false;
            }
            CounterScriptOperator csop = obj as CounterScriptOperator;
            if (csop == null)
            {
                return false;
            }

            // Check equality on the operator type
            return this.Operator.Equals(csop.Operator);
        }

        /// <summary>
        /// Overrides the default GetHashCode() functionality
        /// </summary>
        /// <returns>An integer representing a unique identifier for the instance</returns>
        public override int GetHashCode()
        {
            // Operator must be set, otherwise this throws and the instance cannot be used as a
            // hash key.
            return this.Operator.GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Class used to build specific counter script operator types
    /// </summary>
    internal class CounterScriptOperatorType
    {
        #region Member Attributes

        /// <summary>
        /// The available script operator types
        /// </summary>
        internal enum OP
        {
            /// <summary>
            /// The AND operator
            /// </summary>
            AND,

            /// <summary>
            /// The OR operator
            /// </summary>
            OR,

            /// <summary>
            /// The NOT operator
            /// </summary>
            NOT,

            /// <summary>
            /// The integer multiply operator
            /// </summary>
            INT_MUL,

            /// <summary>
            /// The minus operator
            /// </summary>
            MINUS,

            /// <summary>
            /// The THEN operator
            /// </summary>
            THEN,

            /// <summary>
            /// The latch operator
            /// </summary>
            LATCH,

            /// <summary>
            /// The one shot operator
            /// </summary>
            ONE_SHOT
        }

        /// <summary>
        /// Script operator types defined as either unary or binary operators
        /// </summary>
        internal enum OPType
        {
            /// <summary>
            /// Binary operator
            /// </summary>
            BINARY,

            /// <summary>
            /// Unary operator
            /// </summary>
            UNARY
        }
        /// <summary>
        /// The internal representation of the AND operator
        /// </summary>
        internal static readonly CounterScriptOperatorType OP_AND;

        /// <summary>
        /// The internal representation of the OR operator
        /// </summary>
        internal static readonly CounterScriptOperatorType OP_OR;

        /// <summary>
        /// The internal representation of the NOT operator
        /// </summary>
        internal static readonly CounterScriptOperatorType OP_NOT;

        /// <summary>
        /// The internal representation of the INT MULTIPLY operator
        /// </summary>
        internal static readonly CounterScriptOperatorType OP_INT_MUL;

        /// <summary>
        /// The internal representation of the MINUS operator
        /// </summary>
        internal static readonly CounterScriptOperatorType OP_MINUS;

        /// <summary>
        /// The internal representation of the THEN operator
        /// </summary>
        internal static readonly CounterScriptOperatorType OP_THEN;

        /// <summary>
        /// The internal representation of the LATCH operator
        /// </summary>
        internal static readonly CounterScriptOperatorType OP_LATCH;

        /// <summary>
        /// The internal representation of the ONE_SHOT operator
        /// </summary>
        internal static readonly CounterScriptOperatorType OP_ONE_SHOT;

        /// <summary>
        /// List of all the available operators
        /// </summary>
        private static readonly IList<CounterScriptOperatorType> m_allOperators = new List<CounterScriptOperatorType>();

        /// <summary>
        /// Read only list of all the available operators
        /// </summary>
        internal static readonly System.Collections.ObjectModel.ReadOnlyCollection<CounterScriptOperatorType> AllOperators;
        #endregion

        #region Accessor Methods

        /// <summary>
        /// Gets or sets the operator type
        /// </summary>
        internal OP Operator { get; private set; }

        /// <summary>
        /// Gets or sets the operator specific logic type (Unary or Binary)
        /// </summary>
        internal OPType OperatorType { get; private set; }

        /// <summary>
        /// Gets or sets the string representation of the operator
        /// </summary>
        internal string OperatorSymbol { get; private set; }
        #endregion

        #region Static Contructor

        /// <summary>
        /// Creates an instance of counter script operator type. Mainly, this constructor
        /// a list of the available operators for use
        /// </summary>
        static CounterScriptOperatorType()
        {
            // Define the available operators and their unary or binary properties
            OP_AND = new CounterScriptOperatorType(OP.AND, OPType.BINARY, "&");
            // A symbol must be a single token that contains no comma or semicolon, because scripts
            // are split on those characters.
            OP_OR = new CounterScriptOperatorType(OP.OR, OPType.BINARY, "|");
            // NOT, MINUS, LATCH and ONE_SHOT take a single sub expression. The other operators
            // need two sub expressions.
            OP_NOT = new CounterScriptOperatorType(OP.NOT, OPType.UNARY, "!");
            OP_INT_MUL = new CounterScriptOperatorType(OP.INT_MUL, OPType.BINARY, "*");
            // MINUS is declared unary here, so in the structure check it follows one sub
            // expression and does not combine two.
            OP_MINUS = new CounterScriptOperatorType(OP.MINUS, OPType.UNARY, "-");
            OP_THEN = new CounterScriptOperatorType(OP.THEN, OPType.BINARY, "T");
            OP_LATCH = new CounterScriptOperatorType(OP.LATCH, OPType.UNARY, "H");
            OP_ONE_SHOT = new CounterScriptOperatorType(OP.ONE_SHOT, OPType.UNARY, "S");

            // Add the available counter operators to the list of available counters
            m_allOperators.Add(OP_AND);
            // The order of this list decides which entry CreateOperatorFromString matches first.
            // Every symbol is distinct, so the order does not change the result.
            m_allOperators.Add(OP_OR);
            m_allOperators.Add(OP_NOT);
            m_allOperators.Add(OP_INT_MUL);
            m_allOperators.Add(OP_MINUS);
            m_allOperators.Add(OP_THEN);
            m_allOperators.Add(OP_LATCH);
            m_allOperators.Add(OP_ONE_SHOT);

            // Set the exported operator list
            AllOperators = new System.Collections.ObjectModel.ReadOnlyCollection<CounterScriptOperatorType>(m_allOperators);
        }
        #endregion

        #region Class Constructor

        /// <summary>
        /// Creates an instance of counter script operator type. Mainly, this constructor
        /// is intended to be used by the static constructor to create a list to the available
        /// operators for use in the counter logic script
        /// </summary>
        /// <param name="op">The <see cref="CounterScriptOperatorType.OP">OP</see> op code defining this instance of the operator</param>
        /// <param name="opType">The <see cref="CounterScriptOperatorType.OPType">OPType</see> defining this instance of the operator</param>
        /// <param name="opSymbol">The string representation of the operator</param>
        internal CounterScriptOperatorType(OP op, OPType opType, string opSymbol)
        {
            // Check the inputs
            if (string.IsNullOrEmpty(opSymbol))
            {
                // A symbol is required because it is both the parse key and the ToString output.
                throw new ArgumentException("opSymobol can not be null or empty", "opSymbol");
            }
            if (string.IsNullOrWhiteSpace(opSymbol))
            {
                throw new ArgumentException("opSymobol can not be null or white space", "opSymbol");
            }

            // Set the state
            Operator = op;
            OperatorType = opType;
            OperatorSymbol = opSymbol;
        }
        #endregion

        #region Function Overrides

        /// <summary>
        /// Overrides the Equals(object) method that allows two instances to be compared
        /// by their properties instead of by their reference
        /// </summary>
        /// <param name="obj">The object to compare the instance to</param>
        /// <returns>True if the objects are equivalent, false otherwise</returns>
        public override bool Equals(object obj)
        {
            // Check some things first
            if (obj == null)
            {
                return false;
            }
            CounterScriptOperatorType op = obj as CounterScriptOperatorType;
            if (op == null)
            {
                return false;
            }

            // Check equality on the operator type, the operator logic, and the string symbol
            return ((op.Operator == this.Operator) && (op.OperatorType == this.OperatorType) && string.Equals(op.OperatorSymbol, this.OperatorSymbol));
        }

        /// <summary>
        /// Overrides the default GetHashCode() method
        /// </summary>
        /// <returns>An integer that represents a unique identifier for the current instance</returns>
        public override int GetHashCode()
        {
            return this.Operator.GetHashCode() ^ this.OperatorType.GetHashCode() ^ OperatorSymbol.GetHashCode();
        }

        /// <summary>
        /// Overrides the ToString() method, displaying the current state of this instance as a string
        /// </summary>
        /// <returns>The string with a unique representation of the instance</returns>
        public override string ToString()
        {
            // This must stay the same text as the parse key, so that printing a stack and parsing
            // it again gives the same result.
            return OperatorSymbol;
        }

        /// <summary>
        /// The user-facing name. INT_MUL and MINUS keep their symbols, and any OP missing from the
        /// switch gives an empty string.
        /// </summary>
        internal string FriendlyString()
        {
            string result = string.Empty;

            switch (Operator)
            {
                case OP.AND:
                    result = "AND";
                    break;
                case OP.INT_MUL:
                    result = "*";
                    break;
                case OP.LATCH:
                    result = "Latch";
                    break;
                case OP.MINUS:
                    result = "-";
                    break;
                case OP.NOT:
                    result = "NOT";
                    break;
                case OP.ONE_SHOT:
                    result = "One Shot";
                    break;
                case OP.OR:
                    result = "OR";
                    break;
                case OP.THEN:
                    result = "Then";
                    break;
            }

            return result;
        }
        #endregion
    }
}
