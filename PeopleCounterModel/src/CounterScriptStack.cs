using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PeopleCounterModel
{
    /// <summary>
    /// Exception used to signal an unexpected result while operating with logic
    /// script stacks
    /// </summary>
    internal class InvalidScriptStackException : Exception
    {
        internal InvalidScriptStackException(string message)
            : base(message)
        { }

        internal InvalidScriptStackException(string message, Exception innerException)
            : base(message, innerException)
        { }

    }

    /// <summary>
    /// An ordered sequence of operands and operators in postfix script order, for example
    /// "L0,L1,T,G,*;". The last token parsed is the top of the stack.
    /// </summary>
    internal class CounterScriptStack
    {
        #region Member Attributes

        /// <summary>
        /// Internal list to hold logic operators. Note: The first element tested on the 
        /// stack will be the first element added to the stack. This is different than the
        /// way the counter script is parsed from a string, where the first element tested will
        /// be the last element in the string
        /// </summary>
        private readonly Stack<Object> m_scriptStack = new Stack<object>();
        /// <summary>
        /// A match is a comma separated list of known tokens ending in ';'. The pattern has no
        /// anchors, so a valid run anywhere in the string is enough. Any bad tokens that remain are
        /// caught later by the per token parse.
        /// </summary>
        private static readonly string SINGLE_STACK_REGEX_MATCH = @"(?:L[0-9]+,|E[0-9]+,|C[0-9]+,|G,|\x26,|\x7C,|\x21,|\x2A,|\x2D,|T,|H,|S,)*(?:L[0-9]+|E[0-9]+|C[0-9]+|G|\x26|\x7C|\x21|\x2A|\x2D|T|H|S);";
        #endregion

        /// <summary>
        /// Internal enum used to track what type of elements in a stack are being checked when checking the script's validity
        /// </summary>
        private enum StackCheckElementsType
        {
            /// <summary>
            /// NOT_SET marks a slot that has no element, such as the end of the stack.
            /// </summary>
            NOT_SET,
            OPERAND,
            OPERATOR_BINARY,
            OPERATOR_UNARY,
            /// <summary>
            /// A run of elements that has already been reduced to a single value.
            /// </summary>
            SUB_EXPRESSION
        }

        #region Function Overrides

        /// <summary>
        /// Overrides the <see cref="Equals(object)">Equals</see> method
        /// </summary>
        /// <param name="obj">The object to check equality against</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            CounterScriptStack csStack = obj as CounterScriptStack;
            if (csStack == null)
            {
                return false;
            }

            // Check size equality
            if (m_scriptStack.Count != csStack.m_scriptStack.Count)
            {
                return false;
            }
            
            // Check stack element equality
            object[] thisStack = m_scriptStack.ToArray();
            object[] opStack = csStack.m_scriptStack.ToArray();
            for (int i = 0; i < m_scriptStack.Count; i++)
            {
                if (!thisStack[i].Equals(opStack[i]))
                {
                    return false;
                }
            }

            // If we get here, the two stacks must be equal
            return true;
        }

        /// <summary>
        /// Overrides the default GetHashCode() method
        /// </summary>
        /// <returns>An integer representing the unique identifier of the current instance</returns>
        public override int GetHashCode()
        {
            int result = 0;
            foreach (object ob in m_scriptStack)
            {
                // XOR does not depend on order, so stacks that hold the same elements in a
                // different order get the same hash. Equals still tells them apart.
                result = result ^ ob.GetHashCode();
            }
            return result;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Class constructor of the CounterScriptStack object type
        /// </summary>
        internal CounterScriptStack()
        {
            // Nothing to do
        }

        /// <summary>
        /// Resets the internal logic stack
        /// </summary>
        internal void ResetStack()
        {
            m_scriptStack.Clear();
        }

        /// <summary>
        /// Pushes a <see cref="CounterScriptOperator">CounterScriptOperator</see> onto the script stack
        /// </summary>
        /// <param name="op">The <see cref="CounterScriptOperator">CounterScriptOperator</see> instance to be added to the script</param>
        internal void PushOperator(CounterScriptOperator op)
        {
            if (op == null)
            {
                // Nulls are refused because every element is later classified and printed without
                // a null check.
                throw new ArgumentNullException("op", string.Format("{0} op can not be null",MethodInfo.GetCurrentMethod().Name));
            }

            // Add the operator to the script
            m_scriptStack.Push(op);
        }

        /// <summary>
        /// Pushes a <see cref="CounterScriptOperand">CounterScriptOperand</see> onto the script stack
        /// </summary>
        /// <param name="op">The <see cref="CounterScriptOperand">CounterScriptOperand</see> instance to be added to the script</param>
        internal void PushOperand(CounterScriptOperand op)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", string.Format("{0} op can not be null",MethodInfo.GetCurrentMethod().Name));
            }

            // Add the operand to the script
            m_scriptStack.Push(op);
        }

        /// <summary>
        /// Pops an instance of <see cref="CounterScriptOperator">CounterScriptOperator</see> or
        /// <see cref="CounterScriptOperand">CounterScriptOperand</see>
        /// </summary>
        internal void Pop()
        {
            // Throws InvalidOperationException on an empty stack.
            m_scriptStack.Pop();
        }

        /// <summary>
        /// Returns the total number of operators in the script stack
        /// </summary>
        /// <returns>An integer specifying the total number of operator in the in the script stack</returns>
        internal int OperatorCount()
        {
            int result = 0;
            foreach (object op in m_scriptStack)
            {
                if (op is CounterScriptOperator)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the total number of a specific operator type in the script stack
        /// </summary>
        /// <param name="opType">The <see cref="CounterScriptOperatorType">CounterScriptOperatorType</see> to check in the stack</param>
        /// <returns>An integer specifying the total number of the counter script operator script operator in the stack</returns>
        internal int OperatorTypeCount(CounterScriptOperatorType opType)
        {
            // Check some things first
            if (opType == null)
            {
                throw new ArgumentNullException("opType", string.Format("{0} opType can not be null",MethodInfo.GetCurrentMethod().Name));
            }

            int result = 0;
            foreach (object op in m_scriptStack)
            {
                if (op is CounterScriptOperator)
                {
                    CounterScriptOperator csop = op as CounterScriptOperator;
                    // This is reference equality. It relies on operators holding the shared static
                    // instances from CounterScriptOperatorType.
                    if (csop.Operator == opType)
                    {
                        result++;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a <see cref="List{Type}">List</see> of all of the 
        /// <see cref="CounterScriptOperand">CounterScriptOperand</see>'s in the script stack
        /// </summary>
        /// <returns>A generic <see cref="List{CounterScriptOperand}">List</see> of <see cref="CounterScriptOperand">CounterScriptOperand</see> instances</returns>
        internal List<CounterScriptOperand> GetAllOperands()
        {
            List<CounterScriptOperand> result = new List<CounterScriptOperand>();
            // The result is grouped by type in the order C, E, G, L, and each group is in script
            // order. It does not follow the overall script order.
            result.AddRange(GetOperandsByType(CounterScriptOperand.OP.C));
            result.AddRange(GetOperandsByType(CounterScriptOperand.OP.E));
            result.AddRange(GetOperandsByType(CounterScriptOperand.OP.G));
            result.AddRange(GetOperandsByType(CounterScriptOperand.OP.L));
            return result;
        }

        /// <summary>
        /// Returns a <see cref="List{Type}">List</see> of <see cref="CounterScriptOperand">CounterScriptOperand</see>
        /// In the order the operands are found in the stacks
        /// </summary>
        /// <param name="opType">The type of operand to search for in the stack</param>
        /// <returns>A generic <see cref="List{CounterScriptOperand}">List</see> of <see cref="CounterScriptOperand">CounterScriptOperand</see> instances</returns>
        internal List<CounterScriptOperand> GetOperandsByType(CounterScriptOperand.OP opType)
        {
            List<CounterScriptOperand> result = new List<CounterScriptOperand>();
            // Enumerating a Stack runs from the top down, which is the reverse of script order.
            foreach (object o in m_scriptStack)
            {
                if (o is CounterScriptOperand)
                {
                    CounterScriptOperand csop = o as CounterScriptOperand;
                    if (csop.OperandType == opType)
                    {
                        result.Add(csop);
                    }
                }
            }

            // Reverse the list before we return it because the stacks
            // are constructed in the opposite order to how they are parsed.
            result.Reverse();
            return result;
        }

        /// <summary>
        /// Returns true if the script stack contains the counter script operand, false otherwise
        /// </summary>
        /// <param name="op">The <see cref="CounterScriptOperand">CounterScriptOperand</see> to look for in the script stack</param>
        /// <returns>True if the script stack contains the counter script operand, false otherwise</returns>
        internal bool ContainsOperand(CounterScriptOperand op)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", string.Format("{0} op can not be null",MethodInfo.GetCurrentMethod().Name));
            }
            foreach (object o in m_scriptStack)
            {
                if (o is CounterScriptOperand)
                {
                    CounterScriptOperand csop = o as CounterScriptOperand;
                    // This is value equality, so any operand with the same type and index counts
                    // as found.
                    if (op.Equals(csop))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Changes the operand index value of the passed <see cref="CounterScriptOperand">CounterScriptOperand</see>
        /// </summary>
        /// <param name="op">The <see cref="CounterScriptOperand">CounterScriptOperand</see> to change the operand index for</param>
        /// <param name="newIndex">The new operand index to use</param>
        internal void ChangeOperandIndex(CounterScriptOperand op, int newIndex)
        {
            if (op == null)
            {
                throw new ArgumentNullException("op", string.Format("{0} op can not be null",MethodInfo.GetCurrentMethod().Name));
            }
            
            // The passed instance, if it is stored here, is changed last so it still matches its duplicates.
            foreach (object o in m_scriptStack.OrderBy(s => object.ReferenceEquals(s, op)).ToList())
            {
                if (o is CounterScriptOperand)
                {
                    CounterScriptOperand csop = o as CounterScriptOperand;
                    if (op.Equals(csop))
                    {
                        // Changes every matching operand in place, including all duplicates. The
                        // objects changed are the ones stored in the stack.
                        csop.OperandIndex = newIndex;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the contents of this instance as an array
        /// </summary>
        /// <returns>An array containing the stack contents of this instance</returns>
        internal object[] GetStackContents()
        {
            // Elements are returned from the top down, which is the reverse of script order. The
            // array holds the live operand and operator objects.
            return m_scriptStack.ToArray();
        }

        /// <summary>
        /// Returns the total number of operators of type THEN and ONE_SHOT and LATCH in the script stack
        /// </summary>
        /// <returns>An integer specifying the total number of THEN and ONE_SHOT Operators in the in the script stack</returns>
        internal int TotalPersistantStateOperatorCount()
        {
            // THEN, ONE_SHOT and LATCH are counted as operators that keep state. Callers use this
            // total to stay under the state limit.
            return this.OperatorTypeCount(CounterScriptOperatorType.OP_THEN) +
                this.OperatorTypeCount(CounterScriptOperatorType.OP_ONE_SHOT) +
                this.OperatorTypeCount(CounterScriptOperatorType.OP_LATCH);
        }

        /// <summary>
        /// Returns the number of operands in the script stack
        /// </summary>
        /// <returns>An integer specifying the total number of operands in the in the script stack</returns>
        internal int OperandCount()
        {
            int result = 0;
            foreach (object op in m_scriptStack)
            {
                if (op is CounterScriptOperand)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the script stack from a string
        /// </summary>
        /// <param name="script">The counter script that is to be imported into this instance of the stack</param>
        internal void ParseStackString(string script)
        {
            // Check the inpupt
            if (string.IsNullOrEmpty(script))
            {
                throw new ArgumentException(MethodInfo.GetCurrentMethod().Name + " script can not be null or empty","script");
            }
            if (string.IsNullOrWhiteSpace(script))
            {
                throw new ArgumentException(MethodInfo.GetCurrentMethod().Name + " script can not be null or whitespace", "script");
            }

            // Initial checks on the script itself
            if (script.Length > 55)
            {
                // Scripts longer than 55 characters are rejected before any parsing is done.
                throw new InvalidScriptStackException(MethodInfo.GetCurrentMethod().Name + "Script too long");
            }

            if (!Regex.IsMatch(script, SINGLE_STACK_REGEX_MATCH))
            {
                throw new InvalidScriptStackException(MethodInfo.GetCurrentMethod().Name + " Invalid script format");
            }

            // Remove the last ';' from the script
            string tmpScript = script.TrimEnd(new char[] { ';' });

            // Split the script into individual operators and oerands
            string[] individualInstructions = tmpScript.Split(new char[]{','});

            // Tokens are appended onto anything already in the stack. A stack that is not empty
            // ends up holding both scripts.
            foreach (string str in individualInstructions)
            {
                // Set to null at the start of every loop iteration
                CounterScriptOperand csop = null;
                CounterScriptOperator scriptOperator = null;

                // Attempt to create an operand of the string and add it to the stack
                csop = CounterScriptOperand.CreateOperandFromString(str);

                // Attempt to create an operator out of the string and add it to the stack
                scriptOperator = CounterScriptOperator.CreateOperatorFromString(str);

                // Check which one is valid
                if (csop != null)
                {
                    m_scriptStack.Push(csop);
                }
                else if (scriptOperator != null)
                {
                    m_scriptStack.Push(scriptOperator);
                }
                else
                {
                    // On a bad token the whole stack is cleared, including anything that was there
                    // before this call.
                    m_scriptStack.Clear();
                    throw new InvalidScriptStackException(MethodInfo.GetCurrentMethod().Name + " Invalid script");
                }
            }

            // Check the stack for valid ordering, if the stack is not valid then 
            // the entire stack will be cleared
            if (!CheckStack())
            {
                // A structure error also clears the stack, so a failed parse never leaves a
                // partial script behind.
                m_scriptStack.Clear();
                throw new InvalidScriptStackException(MethodInfo.GetCurrentMethod().Name + " Invalid script stack");
            }
        }

        /// <summary>
        /// Checks the internal script for correctness
        /// </summary>
        /// <returns>True if the script logic is correct, false otherwise</returns>
        internal bool CheckStack()
        {
            // Do some basic checks, make sure some defined maxiumn sizes are not
            // exceeded
            if (m_scriptStack.Count < 1)
            {
                // An empty stack is never a valid script.
                return false;
            }

            // Check each operand to make sure it's a valid index
            List<CounterScriptOperand> operandList = this.GetAllOperands();
            foreach (CounterScriptOperand op in operandList)
            {
                // Indexes allowed: external inputs 0 to 7, lines 0 to 15, counters 0 to 31. A
                // negative index cannot occur from parsing, because the regex allows no sign.
                if ((op.OperandType == CounterScriptOperand.OP.E) && (op.OperandIndex > 7))
                {
                    return false;
                }
                if ((op.OperandType == CounterScriptOperand.OP.L) && (op.OperandIndex > 15))
                {
                    return false;
                }
                if ((op.OperandType == CounterScriptOperand.OP.C) && (op.OperandIndex > 31))
                {
                    return false;
                }
            }

            // Check to see if there are too many operators
            if (this.OperatorCount() > 16)
            {
                return false;
            }

            // Call the recursive stack checker which will attempt to classify the stack logic
            return CheckStackStructure(m_scriptStack.ToArray());
        }

        /// <summary>
        /// Checks the logic of a counter script
        /// </summary>
        /// <param name="stack">The stack of elements to check</param>
        /// <returns>True if the stack can be explained by "(A Binary or Op)B" then 
        /// substiting B for (A Binary or Op)B or "(!A)" then substituting A for (!A)
        /// recursively until the entire stack is resolved
        /// </returns>
        private bool CheckStackStructure(object[] stack)
        {
            // Check some paramters first
            if (stack == null)
            {
                throw new ArgumentNullException("stack", string.Format("{0} stack can not be null",MethodInfo.GetCurrentMethod().Name));
            }
            if (stack.Count() == 0)
            {
                return false;
            }

            // Move the stack array into a generic stack, this will
            // allow us to pop elements off one by one
            Stack<object> genericStack = new Stack<object>();
            // Pushing the top first array reverses it, so the pops that follow come out in script
            // order, starting with the first token.
            foreach (object op in stack)
            {
                genericStack.Push(op);
            }

            // Checks for the structure of "A", "A op B", or "!A"

            // Set the defaults for the elements
            StackCheckElementsType element1 = StackCheckElementsType.NOT_SET;
            StackCheckElementsType element2 = StackCheckElementsType.NOT_SET;
            StackCheckElementsType element3 = StackCheckElementsType.NOT_SET;

            // If their is only one element on the so far then the next element
            // has to be an operand of some time.
            if (genericStack.Count == 1)
            {
                element1 = CheckStackClasifyStackElement(genericStack.Pop());
            }

            // Check for two element logic
            else if (genericStack.Count == 2)
            {
                // Two elements are valid only as an operand followed by a unary operator, such as
                // "L0,!".
                element1 = CheckStackClasifyStackElement(genericStack.Pop());
                element2 = CheckStackClasifyStackElement(genericStack.Pop());
            }
                
            // Check the logic. The first item on this stack should always be an operand or an unary operator
            else if (genericStack.Count > 2)
            {
                // Three or more elements: the first three tokens are classified, for example
                // "L0,L1,T" gives OPERAND, OPERAND, OPERATOR_BINARY.
                element1 = CheckStackClasifyStackElement(genericStack.Pop());
                element2 = CheckStackClasifyStackElement(genericStack.Pop());
                element3 = CheckStackClasifyStackElement(genericStack.Pop());
            }

            // Call the recursive check
            return CheckStackSubExpressions(genericStack, element1, element2, element3);
        }

        /// <summary>
        /// Classifies the type of elements in the stack until they are reduced down to a single element
        /// </summary>
        /// <param name="element">The element to classify</param>
        /// <returns>The <see cref="StackCheckElementsType">StackCheckElementsType</see> of the element passed</returns>
        private StackCheckElementsType CheckStackClasifyStackElement(object element)
        {
            // Make sure the parameter is valid
            if (element == null)
            {
                // Cannot occur for stacks built through the push methods, which refuse null.
                throw new ArgumentNullException("element", string.Format("{0} element can not be null",MethodInfo.GetCurrentMethod().Name));
            }

            // The element is an operand object
            if (element is CounterScriptOperand)
            {
                return StackCheckElementsType.OPERAND;
            }

            // The element is an operator object
            else if (element is CounterScriptOperator)
            {
                CounterScriptOperator op = element as CounterScriptOperator;

                // The operator is a binary operator
                if (op.Operator.OperatorType == CounterScriptOperatorType.OPType.BINARY)
                {
                    return StackCheckElementsType.OPERATOR_BINARY;
                }

                //  The operator is a unary operator
                else
                {
                    return StackCheckElementsType.OPERATOR_UNARY;
                }
            }

            // The element is not classifyable
            else
            {
                // Only operands and operators are stored, so NOT_SET here can come only from an
                // object of another type.
                return StackCheckElementsType.NOT_SET;
            }
        }

        /// <summary>
        /// Takes the rest of the stack and recursves it to check stack logic
        /// </summary>
        /// <param name="restOfStack">The stack to recurse and check for logic</param>
        /// <param name="lastElement1">The last 1st element found in the stack</param>
        /// <param name="lastElement2">The last 2nd element found in the stack</param>
        /// <returns>True if the script logic is correct to this point in the stack, false otherwise</returns>
        private bool CheckStackExtractAndRecurse(Stack<object> restOfStack, StackCheckElementsType lastElement1, StackCheckElementsType lastElement2)
        {
            // Exit condition
            if (restOfStack.Count == 0)
            {
                // All tokens have been used and every reduction so far succeeded, so the script is
                // valid.
                return true;
            }

            // Get the next elements in the stack
            StackCheckElementsType element1 = StackCheckElementsType.NOT_SET;
            StackCheckElementsType element2 = StackCheckElementsType.NOT_SET;
            // When nothing is carried over, the next one or two tokens are read. Otherwise the
            // carried element comes first and one more token is read.
            if (lastElement2 == StackCheckElementsType.NOT_SET)
            {
                if (restOfStack.Count == 1)
                {
                    element1 = CheckStackClasifyStackElement(restOfStack.Pop());
                }
                else
                {
                    element1 = CheckStackClasifyStackElement(restOfStack.Pop());
                    element2 = CheckStackClasifyStackElement(restOfStack.Pop());
                }
            }
            else
            {
                element1 = lastElement2;
                element2 = CheckStackClasifyStackElement(restOfStack.Pop());
            }

            // The reduced value becomes the first element. For example "L0,L1,T,G,*" reduces to
            // SUB, then SUB with G and *, then SUB, which is accepted.
            return CheckStackSubExpressions(restOfStack, lastElement1, element1, element2);
        }

        /// <summary>
        /// Checks all the cases of 3 element sub expressions
        /// </summary>
        /// <param name="restOfStack">The rest of the stack to search</param>
        /// <param name="element1">The first element in the expression</param>
        /// <param name="element2">The second element in the expression</param>
        /// <param name="element3">The third element in the expresssion</param>
        /// <returns>True if the stack logic is valid to this point, false otherwise</returns>
        private bool CheckStackSubExpressions(Stack<object> restOfStack, StackCheckElementsType element1, StackCheckElementsType element2, StackCheckElementsType element3)
        {
            // Check "A"
            if ((element1 == StackCheckElementsType.OPERAND) && (element2 == StackCheckElementsType.NOT_SET) && (element3 == StackCheckElementsType.NOT_SET))
            {
                // Matches only when the operand is the last token, because both later slots are
                // empty.
                return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, StackCheckElementsType.NOT_SET);
            }

            // Check "!sub_Expression"
            if ((element1 == StackCheckElementsType.OPERAND) || (element1 == StackCheckElementsType.SUB_EXPRESSION))
            {
                if (element2 == StackCheckElementsType.OPERATOR_UNARY)
                {
                    // The value with its unary operator reduces to one value. The third element,
                    // if read, is carried into the next step.
                    return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, element3);
                }
            }

            // Check sub_Exp Op sub_Exp
            if ((element1 == StackCheckElementsType.OPERAND) || (element1 == StackCheckElementsType.SUB_EXPRESSION))
            {
                if ((element2 == StackCheckElementsType.OPERAND) || (element2 == StackCheckElementsType.SUB_EXPRESSION))
                {
                    if (element3 == StackCheckElementsType.OPERATOR_BINARY)
                    {
                        // Two values followed by a binary operator reduce to one value, which is a
                        // postfix binary step.
                        return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, StackCheckElementsType.NOT_SET);
                    }
                }
            }

            if (element1 == StackCheckElementsType.SUB_EXPRESSION)
            {
                // Check "A" substitution
                if ((element2 == StackCheckElementsType.OPERAND) && (element3 == StackCheckElementsType.NOT_SET))
                {
                    // Accepts a final value followed by one more operand. This reached only when
                    // the operand is the last token.
                    return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, StackCheckElementsType.NOT_SET);
                }

                // Check "!sub_Expression" substitution
                if ((element2 == StackCheckElementsType.OPERAND) || (element2 == StackCheckElementsType.SUB_EXPRESSION))
                {
                    if (element3 == StackCheckElementsType.OPERATOR_UNARY)
                    {
                        // For the shape value, value, unary, both values are carried on as sub
                        // expressions. The second one has now taken its unary operator.
                        return CheckStackExtractAndRecurse(restOfStack, StackCheckElementsType.SUB_EXPRESSION, StackCheckElementsType.SUB_EXPRESSION);
                    }
                }
            }

            // None of the above conditions were met
            return false;
        }

        /// <summary>
        /// Creates a string representation of the internal script stack
        /// </summary>
        /// <returns>A string representation of the internal script stack</returns>
        internal string CreateStackString()
        {
            string output = string.Empty;
            if (m_scriptStack.Count > 0)
            {
                // The array is reversed so that the output is in script order, with the first
                // pushed element first.
                object[] tmpStack = m_scriptStack.ToArray().Reverse().ToArray();
                foreach (object ob in tmpStack)
                {
                    output += ob.ToString() + ",";
                }

                // Remove the last "," and add the ";" inplace of it
                output = output.TrimEnd(new char[] { ',' });
                // The output is in the same form ParseStackString reads. An empty stack gives an
                // empty string with no ';'.
                output += ";";
            }

            return output;
        }

        /// <summary>
        /// Operands appear by name, MINUS appears as "-", and all other operators are left out,
        /// though each still gets its own comma.
        /// </summary>
        internal string FriendlyString()
        {
            string output = string.Empty;
            if (m_scriptStack.Count > 0)
            {
                object[] tmpStack = m_scriptStack.ToArray().Reverse().ToArray();
                foreach (object ob in tmpStack)
                {
                    if (ob is CounterScriptOperand)
                    {
                        CounterScriptOperand op = ob as CounterScriptOperand;
                        output += op.FriendlyString();
                    }
                    if (ob is CounterScriptOperator)
                    {
                        CounterScriptOperator op = ob as CounterScriptOperator;

                        if (op.Operator.Operator == CounterScriptOperatorType.OP.MINUS)
                        {
                            // This is an operator that we actually want to display to the user
                            // minus is sort of a special operator in this implmentation
                            // it's just a indicator to subtract the result of the operand that is the next
                            // element in the stack from the current accumulator.

                            output += op.FriendlyString();
                        }
                    }

                    // Because of the skipped operators, adjacent commas can appear, as in "Line
                    // 0,Line 1,". Only the trailing commas are removed.
                    output += ",";
                }

                // Remove the last ","
                output = output.TrimEnd(new char[] { ',' });
            }

            return output;
        }
        #endregion

    }
}
