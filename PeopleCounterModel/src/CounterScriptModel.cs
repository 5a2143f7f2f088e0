using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;

namespace PeopleCounterModel {
    /// <summary>
    /// Model for handling all of the stack parsing
    /// </summary>
    internal class CounterScriptModel {

        /// <summary>
        /// List of counter script stacks in this script
        /// </summary>
        private readonly List<CounterScriptStack> m_scriptStacks = 
            new List<CounterScriptStack>();

        /// <summary>
        /// Both SM and Human Readable string match
        /// </summary>
        private static readonly string SCRIPT_REGEX_MATCH = @"(?:(?:L[0-9]+,|E[0-9]+,|C[0-9]+,|G,|\x26,|\x7C,|\x21,|\x2A,|\x2D,|T,|H,|S,)*(?:L[0-9]+|E[0-9]+|C[0-9]+|G|\x26|\x7C|\x21|\x2A|\x2D|T|H|S);)+";
        
        /// <summary>
        /// Script Model Constructor
        /// </summary>
        internal CounterScriptModel() {
        }

        /// <summary>
        /// Creates a deep copy of the counter script model
        /// </summary>
        internal static CounterScriptModel Copy(CounterScriptModel model) {
            if (model == null) {
                throw new ArgumentNullException("model", MethodBase.GetCurrentMethod().Name
                    + " model can not be null");
            }
            // The copy is made by writing each stack to a string and parsing it back, so the copy
            // shares no stack objects with the source. An invalid model is refused because its
            // string might not parse.
            if (!model.CheckScriptModel()) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " model is invalid");
            }
            CounterScriptModel returnModel = new CounterScriptModel();
            foreach (CounterScriptStack stack in model.m_scriptStacks) {
                CounterScriptStack newStack = new CounterScriptStack();
                newStack.ParseStackString(stack.CreateStackString());
                returnModel.m_scriptStacks.Add(newStack);
            }
            return returnModel;
        }

        /// <summary>
        /// Resets and clears the script model
        /// </summary>
        internal void ResetScriptModel() {
            // After a reset, CheckScriptModel returns false until a stack is added again.
            m_scriptStacks.Clear();
        }

        /// <summary>
        /// Adds a stack to the script model
        /// </summary>
        /// <param name="stack"><see cref="CounterScriptStack"/></param>
        internal void AddCounterScriptStack(CounterScriptStack stack) {
            if (stack == null) {
                throw new ArgumentNullException("stack", MethodBase.GetCurrentMethod().Name
                    + " stack should not be null");
            }
            if (!stack.CheckStack()) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " can not add invalid stack");
            }
            // Within one script, up to 64 persistent operators are allowed. The parsers check the
            // system-wide total, which must stay below 64.
            if (TotalPersistantStateOperatorCount() + stack.TotalPersistantStateOperatorCount()
                > 64) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " can not have more than 64 persistant operators in the system");
            }
            m_scriptStacks.Add(stack);
        }


        /// <summary>
        /// Removes a stack from the script model
        /// </summary>
        /// <param name="stack"><see cref="CounterScriptStack"/></param>
        internal void RemoveCounterScriptStack(CounterScriptStack stack) {
            // Removing a stack that is not present does nothing.
            m_scriptStacks.Remove(stack);
        }

        /// <summary>
        /// Returns the number of stacks for this script
        /// </summary>
        /// <returns></returns>
        internal int GetNumStacks() {
            return m_scriptStacks.Count;
        }

        /// <summary>
        /// Returns a list of all stacks
        /// </summary>
        /// <returns></returns>
        internal List<CounterScriptStack> GetAllStacks() {
            // The live list is returned, so changes made by the caller bypass the validation in
            // AddCounterScriptStack.
            return m_scriptStacks;
        }

        /// <summary>
        /// Returns the number of operators in the model
        /// </summary>
        /// <returns></returns>
        internal int TotalOperatorCount() {
            int count = 0;
            foreach (CounterScriptStack stack in m_scriptStacks) {
                count += stack.OperatorCount();
            }
            return count;
        }

        /// <summary>
        /// Returns the total number of that operator type
        /// </summary>
        /// <param name="opType"><see cref="CounterScriptOperatorType"/></param>
        /// <returns></returns>
        internal int TotalOperatorTypeCount(CounterScriptOperatorType opType) {
            if (opType == null) {
                throw new ArgumentNullException("opType", MethodBase.GetCurrentMethod().Name
                    + " opType can not be null");
            }
            int count = 0;
            foreach (CounterScriptStack stack in m_scriptStacks) {
                count += stack.OperatorTypeCount(opType);
            }
            return count;
        }

        /// <summary>
        /// Returns the total count of operates in this script model
        /// that need state
        /// </summary>
        /// <returns></returns>
        internal int TotalPersistantStateOperatorCount() {
            // THEN, LATCH and ONE_SHOT keep state between evaluations, so only these operators
            // count toward the limit of 64.
            return TotalOperatorTypeCount(CounterScriptOperatorType.OP_THEN) 
                + TotalOperatorTypeCount(CounterScriptOperatorType.OP_LATCH)
                + TotalOperatorTypeCount(CounterScriptOperatorType.OP_ONE_SHOT);
        }

        /// <summary>
        /// Returns the number of operands
        /// </summary>
        /// <returns></returns>
        internal int TotalOperandCount() {
            int count = 0;
            foreach (CounterScriptStack stack in m_scriptStacks) {
                count += stack.OperandCount();
            }
            return count;
        }

        /// <summary>
        /// Parses the counter script and populates the script model
        /// </summary>
        /// <param name="script">Either the HR (Human readable) or SM machine
        /// readable script to decode</param>
        internal void ParseCounterScript(string script) {
            if (String.IsNullOrEmpty(script)) {
                throw new ArgumentException(
                    MethodBase.GetCurrentMethod().Name
                    + " ParseCounterScript script can not be null or empty", "script");
            }
            if (String.IsNullOrWhiteSpace(script)) {
                throw new ArgumentException(
                    MethodBase.GetCurrentMethod().Name
                    + " ParseCounterScript script can not be null or whitespace", "script");
            }
            // Scripts longer than 55 characters are rejected before matching.
            if (script.Length > 55) {
                throw new InvalidScriptStackException(
                    MethodBase.GetCurrentMethod().Name
                    + " ParseCounterScript Script too long");
            }
            if(!Regex.IsMatch(script, SCRIPT_REGEX_MATCH)) {
                throw new InvalidScriptStackException(
                    MethodBase.GetCurrentMethod().Name
                    + " ParseCounterScript Invalid script format");
            }
            // Splitting on ';' leaves an empty final element after the closing ';'. The loop below
            // skips it.
            string[] stackSplit = script.Split(new char[] { ';' });
            if (stackSplit.Length < 1) {
                throw new InvalidScriptStackException(
                    MethodBase.GetCurrentMethod().Name
                    + " ParseCounterScript no valid stacks");
            }
            foreach (string s in stackSplit) {
                // Blank segments are skipped, including the empty segment after the last ';'.
                if (!String.IsNullOrEmpty(s) && !String.IsNullOrWhiteSpace(s)) {
                    CounterScriptStack newStack = new CounterScriptStack();
                    // The stack parser expects its own terminating ';', which Split removed, so it
                    // is added back here.
                    newStack.ParseStackString(s + ";");
                    //Append the semicolon back
                    m_scriptStacks.Add(newStack);
                }
            }                        
        }

        /// <summary>
        /// Creates the script string (machine readable)
        /// </summary>
        /// <returns>The machine readable script</returns>
        internal string CreateCounterScriptString() {
            string retString = String.Empty;            
            foreach (CounterScriptStack stack in m_scriptStacks) {
                // Each stack string ends with its own ';', so the strings are joined with no
                // separator.
                retString += stack.CreateStackString();
            }
            return retString;
        }

        /// <summary>
        /// Friendly string
        /// </summary>
        /// <returns></returns>
        internal string FriendlyString() {
            string returnString = String.Empty;
            foreach (CounterScriptStack stack in m_scriptStacks) {
                // A ';' is added after each friendly stack string.
                returnString = returnString + stack.FriendlyString() + ";";
            }
            return returnString;
        }

        /// <summary>
        /// Checks the script model to make sure it is valid
        /// Logic ensures that the model has stacks and that every stack is valid
        /// </summary>
        /// <returns></returns>
        internal bool CheckScriptModel() {
            // An empty model counts as invalid, so the parsers and Copy reject counters that have
            // no script.
            if (m_scriptStacks.Count == 0) {
                return false;
            }
            foreach (CounterScriptStack stack in m_scriptStacks) {
                if (!stack.CheckStack()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if the model contians this operand false if not
        /// </summary>
        /// <param name="op">the operand to check against</param>
        /// <returns></returns>
        internal bool ContainsOperand(CounterScriptOperand op) {
            if (op == null) {
                throw new ArgumentNullException("op", MethodBase.GetCurrentMethod().Name
                    + " op can not be null");
            }
            foreach (CounterScriptStack stack in m_scriptStacks) {
                if (stack.ContainsOperand(op)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Goes through and changes all operands to the new index
        /// </summary>
        /// <param name="op">operand to check, if found change all indexes to newIndex</param>
        /// <param name="newIndex">new operand index</param>
        internal void ChangeAllOperandIndexes(CounterScriptOperand op, int newIndex) {
            if (op == null) {
                throw new ArgumentNullException("op", MethodBase.GetCurrentMethod().Name
                    + " op can not be null");
            }
            // Every stack is visited, so all matching operands in the model get the new index.
            foreach (CounterScriptStack stack in m_scriptStacks) {
                stack.ChangeOperandIndex(op, newIndex);
            }
        }


        #region Overrides
        /// <summary>
        /// Overrides the equals method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            CounterScriptModel csm = obj as CounterScriptModel;
            if (csm == null) {
                return false;
            }
            //Make sure theyre the stack is the same, then go through each item in the
            //stack below, an item can be equal on each, but the position could be different
            //causing different outputs (L0,L1,&; then L1,L0,& flows the operands differently) 
            //Check number of stacks
            if (m_scriptStacks.Count != csm.m_scriptStacks.Count) {
                return false;
            }
            // Stacks are compared by position, so the same stacks in a different order are not
            // equal.
            for (int i = 0; i < m_scriptStacks.Count; i++) {
                //OPeratres also check number equaliteis @ stack level
                if (!m_scriptStacks[i].Equals(csm.m_scriptStacks[i])) {
                    return false;
                }
            }
            //Done
            return true;
        }

        /// <summary>
        /// Overrides the Hashcode function
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() {
            int hash = 0;
            foreach (CounterScriptStack s in m_scriptStacks) {
                // XOR does not depend on stack order, so models that are equal always hash
                // equally. Reordered models also collide, which is allowed.
                hash ^= s.GetHashCode();
            }
            return hash;
        }
#endregion
    }//End class
}//End Namespace
