/*
 * Builds and reads back BASIC_EXTERNAL counters, whose script is one stack holding a single E
 * operand that carries the external number. CreateBasicExternalCounter takes a free disabled slot
 * from the CountersModel and passes it to ModifyBasicExternalCounter. That method builds the
 * stack, checks the model's limit of 64 persistent-state operators, and then overwrites the
 * counter's type, name and script. ExtractBasicExternalCounterInformation reverses this by reading
 * the first E operand of the counter's single stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeopleCounterModel {
    /// <summary>
    /// Contains paring information for an individual counter
    /// </summary>
    internal class BasicExternalCounterParserInfo {

        /// <summary>
        /// The counter to parse
        /// </summary>
        internal String CounterName { get; set; }

        /// <summary>
        /// The external number for the BasicCounterType
        /// </summary>
        internal int ExternalNumber { get; set; }
    }

    /// <summary>
    /// Class for handling the parsing of a Basic Counter Type
    /// </summary>
    internal static class BasicExternalCounterParser {

        /// <summary>
        /// Parse one individual counter from the format
        /// </summary>
        /// <param name="counterModel">the counters model to take a free slot from</param>
        /// <param name="parserInfo">the counter information</param>
        /// <returns></returns>
        internal static IndividualCounterModel CreateBasicExternalCounter(CountersModel counterModel,
            BasicExternalCounterParserInfo parserInfo) {
            if (counterModel == null) {
                throw new ArgumentNullException("counterModel", MethodBase.GetCurrentMethod().Name
                    + " counterModel can not be null");
            }
            if (parserInfo == null) {
                throw new ArgumentNullException("parserInfo", MethodBase.GetCurrentMethod().Name
                    + " parserInfo can not be null");
            }
            // An empty name fails here. A name of only whitespace passes this test and fails the
            // next one.
            if (String.IsNullOrEmpty(parserInfo.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " parserInfo.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(parserInfo.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " parserInfo.CounterName can not be null or whitespace");
            }
            // A null slot gives a null return rather than an exception, so callers must handle
            // null.
            IndividualCounterModel counterSlot = counterModel.GetFreeDisabledCounter();
            if (counterSlot != null) {
                ModifyBasicExternalCounter(counterModel, counterSlot, parserInfo);
                return counterSlot;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Modifys the given counter slot to conform to the parser info
        /// </summary>
        /// <param name="model"></param>
        /// <param name="counterToModify"></param>
        /// <param name="info"></param>
        internal static void ModifyBasicExternalCounter(CountersModel model, IndividualCounterModel counterToModify,
            BasicExternalCounterParserInfo info) {
            if (counterToModify == null) {
                throw new ArgumentNullException("counterToModify", MethodBase.GetCurrentMethod().Name
                    + " counterToModify can not be null");
            }
            if (info == null) {
                throw new ArgumentNullException("parserInfo", MethodBase.GetCurrentMethod().Name
                    + " info can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " info.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(info.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " info.CounterName can not be null or whitespace");
            }
            //Store the current persistant count and then create the stack
            int currentPersistantCount = counterToModify.CounterScript.TotalPersistantStateOperatorCount();

            // The stack is just the E operand, with no operators pushed.
            CounterScriptStack stack = new CounterScriptStack();
            stack.PushOperand(new CounterScriptOperand() {
                OperandType = CounterScriptOperand.OP.E, OperandIndex = info.ExternalNumber
            });
            //Check to see if we have room for the new stack
            if (model.GetTotalPersistantOperators() - currentPersistantCount +
                stack.TotalPersistantStateOperatorCount() >= 64) 
            {
                // The counter's current persistent count is subtracted because its script is about
                // to be replaced. For example, a model total of 63 with 2 held by this counter
                // leaves 61, plus the new stack's count, and that sum must stay below 64.
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }
            // Type, name and script are changed only after all checks have passed, so a thrown
            // exception leaves the counter as it was.
            counterToModify.CounterType = AvailableCounterTypes.BASIC_EXTERNAL;
            counterToModify.CounterName = info.CounterName;
            // Clearing the script before adding gives a counter with exactly one stack, which the
            // extract method below requires.
            counterToModify.CounterScript.ResetScriptModel();
            counterToModify.CounterScript.AddCounterScriptStack(stack);
        }

        /// <summary>
        /// Breaks down the counter into a new BasicCounter type
        /// </summary>
        /// <param name="basicExternalCounter"></param>
        /// <returns></returns>
        internal static BasicExternalCounterParserInfo ExtractBasicExternalCounterInformation(IndividualCounterModel basicExternalCounter) {
            if (basicExternalCounter == null) {
                throw new ArgumentNullException("basicExternalCounter", MethodBase.GetCurrentMethod().Name
                    + " basicExternalCounter can not be null");
            }
            if (basicExternalCounter.CounterScript == null) {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name
                    + " counter script can not be null");
            }                        
            // Only counters already marked BASIC_EXTERNAL can be read back; BASIC_LINE and
            // ALTERNATIVE counters have their own extract methods.
            if (basicExternalCounter.CounterType != AvailableCounterTypes.BASIC_EXTERNAL) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name 
                    + " not a basic line external counter");
            }
            // CheckScriptModel fails on a model with no stacks, so together with the next check
            // exactly one stack remains.
            if (!basicExternalCounter.CounterScript.CheckScriptModel()) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " can not parse invalid script");
            }
            if (basicExternalCounter.CounterScript.GetNumStacks() > 1) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " can not process more than one stack");
            }
            List<CounterScriptStack> stackList = basicExternalCounter.CounterScript.GetAllStacks();
            CounterScriptStack firstAndOnlyStack = stackList[0];


            //Validated the script lets process it
            List<CounterScriptOperand> opList = firstAndOnlyStack.GetOperandsByType(CounterScriptOperand.OP.E);
            // Only E operands are looked at, so any L operands or operators in the stack have no
            // effect on the result.
            BasicExternalCounterParserInfo pInfo = new BasicExternalCounterParserInfo();
            pInfo.CounterName = basicExternalCounter.CounterName;
            // The first E operand in stack order is used. If the stack holds none, indexing
            // opList[0] throws ArgumentOutOfRangeException.
            pInfo.ExternalNumber = opList[0].OperandIndex;
            return pInfo;            
        }
    }//BasicExternalCounterParser
}
