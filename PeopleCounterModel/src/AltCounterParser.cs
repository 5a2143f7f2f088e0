/*
 * Builds and reads back "alternative" counters, whose script ORs two or more line (L) operands
 * together, multiplies the result by a G operand and passes it through a one-shot operator.
 * CreateAltCounter gets a free disabled counter slot from the CountersModel and passes it to
 * ModifyAltCounter. ModifyAltCounter builds one CounterScriptStack, checks it against the model's
 * limit of 64 persistent-state operators, and only then overwrites the counter's type, name and
 * script. ExtractAltCounterInformation works the other way: it reads the L operands from the
 * counter's single stack and looks each index up in a CountLinesModel to rebuild an
 * AltCounterParserInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeopleCounterModel {
    /// <summary>
    /// Contains paring information for an individual counter
    /// </summary>
    internal class AltCounterParserInfo {
        
        /// <summary>
        /// The counter to parse
        /// </summary>
        internal string CounterName { get; set; }
   
        /// <summary>
        /// The complex type needed for the altCounter
        /// </summary>
        internal List<IndividualCountLineModel> LineList { get; set; }
      
        /// <summary>
        /// Constuctor
        /// </summary>
        internal AltCounterParserInfo() {
            // A new info starts with an empty name and no lines, so both create paths reject it
            // until a name is set and at least two lines are added.
            LineList = new List<IndividualCountLineModel>();          
            CounterName = String.Empty;
        }
    }//End AltCounterParserInfo 

    /// <summary>
    /// Class for handling the parsing of a alternative counter type
    /// </summary>
    internal static class AltCounterParser {

        /// <summary>
        /// Parses a altnerative counter from the formating
        /// </summary>
        /// <param name="model"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        internal static IndividualCounterModel CreateAltCounter(CountersModel model,
            AltCounterParserInfo info) {
            if (info == null) {
                throw new ArgumentNullException("info", MethodBase.GetCurrentMethod().Name
                    + " info can not be null");
            }
            if (model == null) {
                throw new ArgumentNullException("model", MethodBase.GetCurrentMethod().Name
                    + " model can not be null");
            }
            // The empty test and the whitespace test give separate messages. A name of only spaces
            // passes the first test and is caught by the second.
            if (String.IsNullOrEmpty(info.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " info.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(info.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " info.CounterName can not be null or white space");
            }
            // The stack starts by ORing two lines, so a single line cannot form an alternative
            // counter.
            if (info.LineList.Count < 2) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " must be at least two lines");
            }
            // If GetFreeDisabledCounter yields null, nothing is modified and null is returned
            // instead of an exception.
            IndividualCounterModel counterSlot = model.GetFreeDisabledCounter();
            if (counterSlot != null) {      
                ModifyAltCounter(model, counterSlot, info);
                return counterSlot;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Takes a counter slot and modifys it to the parser info
        /// </summary>
        /// <param name="model"></param>
        /// <param name="counterToModify"></param>
        /// <param name="info"></param>
        internal static void ModifyAltCounter(CountersModel model,
            IndividualCounterModel counterToModify, AltCounterParserInfo info) {
            if (counterToModify == null) {
                throw new ArgumentNullException("counterToModify",
                    MethodBase.GetCurrentMethod().Name + " counterToModify can not be null");
            }
            if (info == null) {
                throw new ArgumentNullException("info", MethodBase.GetCurrentMethod().Name
                    + " info can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " info.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(info.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " info.CounterName can not be null or white space");
            }
            if (info.LineList.Count < 2) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " must be at least two lines");
            }
            //Store the current persistant count and then create the stack
            int currentPersistantCount = counterToModify.CounterScript.TotalPersistantStateOperatorCount();
            // The stack is filled in postfix order. For lines with indices 3, 5 and 7 it becomes
            // L3, L5, OR, L7, OR, G, INT_MUL, ONE_SHOT.
            CounterScriptStack stack = new CounterScriptStack();
            stack.PushOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.L,
                OperandIndex = info.LineList[0].Index });

            stack.PushOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.L,
                OperandIndex = info.LineList[1].Index });

            stack.PushOperator(new CounterScriptOperator() {
                Operator = CounterScriptOperatorType.OP_OR
            });
            int i;
            // Each extra line pushes its operand and then an OR, which folds it into the running
            // OR of the lines before it.
            for (i = 2; i < info.LineList.Count; i++) {
                stack.PushOperand(new CounterScriptOperand() { OperandType = CounterScriptOperand.OP.L,
                    OperandIndex = info.LineList[i].Index });
                stack.PushOperator(new CounterScriptOperator() {
                    Operator = CounterScriptOperatorType.OP_OR
                });
            }

            //Generate
            stack.PushOperand(new CounterScriptOperand() {
                OperandType = CounterScriptOperand.OP.G
            });
            // Multiplies the ORed line result by the G operand pushed just above.
            stack.PushOperator(new CounterScriptOperator() {
                Operator = CounterScriptOperatorType.OP_INT_MUL
            });
            // ONE_SHOT is one of the three operator types that CounterScriptModel counts as
            // needing persistent state, so it uses up part of the 64-operator budget.
            stack.PushOperator(new CounterScriptOperator() {
                Operator = CounterScriptOperatorType.OP_ONE_SHOT
            });
            //Check to see if we have room for the new stack
            if (model.GetTotalPersistantOperators() - currentPersistantCount +
                stack.TotalPersistantStateOperatorCount() >= 64) 
            {
                // The counter's old script is about to be replaced, so its own count is subtracted
                // from the model total first. For example, a model total of 64 with 1 held by this
                // counter, plus 1 for the new stack, gives 64 and throws; a total of 63 gives 63
                // and passes.
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }
            // The counter is changed only after every check has passed, so the exceptions above
            // leave it untouched.
            counterToModify.CounterType = AvailableCounterTypes.ALTERNATIVE;
            counterToModify.CounterName = info.CounterName;
            // Clearing first means the counter ends up with exactly one stack, which
            // ExtractAltCounterInformation needs, because it refuses scripts with more than one
            // stack.
            counterToModify.CounterScript.ResetScriptModel();
            counterToModify.CounterScript.AddCounterScriptStack(stack);
        }

        /// <summary>
        /// Breaks down the counter into a new alternative type
        /// </summary>
        /// <param name="model"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        internal static AltCounterParserInfo ExtractAltCounterInformation(CountLinesModel model, IndividualCounterModel counter) {
            if (model == null) {
                throw new ArgumentNullException("model", MethodBase.GetCurrentMethod().Name
                    + " model can not be null");
            }
            if (counter == null) {
                throw new ArgumentNullException("counter", MethodBase.GetCurrentMethod().Name
                    + " counter can not be null");
            }
            // This is checked before CheckScriptModel is called on the script below.
            if (counter.CounterScript == null) {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name
                    + " counter script can not be null");
            }
            if (counter.CounterType != AvailableCounterTypes.ALTERNATIVE) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " not a alternative line counter");
            }
            // CheckScriptModel returns false when there are no stacks, so after this check and the
            // next one there is exactly one stack and stackList[0] exists.
            if (!counter.CounterScript.CheckScriptModel()) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " can not parse invalid script");
            }
            if (counter.CounterScript.GetNumStacks() > 1) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " can not process more than one stack");
            }
            AltCounterParserInfo pInfo = new AltCounterParserInfo();
            List<CounterScriptStack> stackList = counter.CounterScript.GetAllStacks();
            CounterScriptStack firstAndOnlyStack = stackList[0];


            //Validated the script lets process it
            List<CounterScriptOperand> opList = firstAndOnlyStack.GetOperandsByType(CounterScriptOperand.OP.L);
            // Only the L operands are read, in stack order. The G operand and all operators are
            // ignored, and each operand index is used directly as a position in model.CountLines.
            foreach (CounterScriptOperand op in opList) {
                //Adds a line from the index
                pInfo.LineList.Add(model.CountLines[op.OperandIndex]);
            }
            // The name is copied from the counter itself, so the resulting info can be passed
            // straight back to ModifyAltCounter.
            pInfo.CounterName = counter.CounterName;                        
            return pInfo;
        }
    }
}
