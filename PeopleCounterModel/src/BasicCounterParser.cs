using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeopleCounterModel {
    /// <summary>
    /// Contains paring informatino for an individual counter
    /// </summary>
    internal class BasicCounterParserInfo {

        /// <summary>
        /// The counter to parse
        /// </summary>
        internal String CounterName { get; set; }

        /// <summary>
        /// The Line Number for the BasicCounterType
        /// </summary>
        internal int LineNumber { get; set; }
    }

    /// <summary>
    /// Class for handling the paring of a Basic Counter Type
    /// </summary>
    internal static class BasicCounterParser {
    
        /// <summary>
        /// Parse one individual counter from the format
        /// </summary>
        /// <param name="counterModel">the counters model to take a free slot from</param>
        /// <param name="parserInfo">the counter information</param>
        /// <returns></returns>
        internal static IndividualCounterModel CreateBasicCounter(CountersModel counterModel,
            BasicCounterParserInfo parserInfo) {
            if (counterModel == null) {
                throw new ArgumentNullException("counterModel", MethodBase.GetCurrentMethod().Name
                    + " counterModel can not be null");
            }
            if (parserInfo == null) {
                throw new ArgumentNullException("parserInfo", MethodBase.GetCurrentMethod().Name
                    + " parserInfo can not be null");
            }
            // A whitespace-only name passes this check and is caught by the next one.
            if (String.IsNullOrEmpty(parserInfo.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " parserInfo.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(parserInfo.CounterName)) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " parserInfo.CounterName can not be null or whitespace");
            }
            // A null return means no disabled slot is free, and nothing is modified in that case.
            IndividualCounterModel counterSlot = counterModel.GetFreeDisabledCounter();
            if (counterSlot != null) {
                ModifyBasicCounter(counterModel, counterSlot, parserInfo);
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
        internal static void ModifyBasicCounter(CountersModel model, IndividualCounterModel counterToModify,
            BasicCounterParserInfo info) {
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

            CounterScriptStack stack = new CounterScriptStack();
            // A basic line counter is one L operand with no operators. LineNumber is written as
            // the operand index without any range check here.
            stack.PushOperand(new CounterScriptOperand() {
                OperandType = CounterScriptOperand.OP.L, OperandIndex = info.LineNumber
            });
            //Check to see if we have room for the new stack
            if (model.GetTotalPersistantOperators() - currentPersistantCount +
                stack.TotalPersistantStateOperatorCount() >= 64) 
            {
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }
            // The type and name are changed only after the limit check passes, so a throw leaves
            // the counter untouched.
            counterToModify.CounterType = AvailableCounterTypes.BASIC_LINE;
            counterToModify.CounterName = info.CounterName;
            counterToModify.CounterScript.ResetScriptModel();
            counterToModify.CounterScript.AddCounterScriptStack(stack);
        }

        /// <summary>
        /// Breaks down the counter into a new BasicCounter type
        /// </summary>
        /// <param name="basicCounter"></param>
        /// <returns></returns>
        internal static BasicCounterParserInfo ExtractBasicCounterInformation(IndividualCounterModel basicCounter) {
            if (basicCounter == null) {
                throw new ArgumentNullException("basicCounter", MethodBase.GetCurrentMethod().Name
                    + " basicCounter can not be null");
            }
            if (basicCounter.CounterScript == null) {
                throw new NullReferenceException(MethodBase.GetCurrentMethod().Name
                    + " counter script can not be null");
            }                        
            if (basicCounter.CounterType != AvailableCounterTypes.BASIC_LINE) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " not a basic line counter");
            }
            // The script must be valid and hold a single stack before the operand list is read.
            if (!basicCounter.CounterScript.CheckScriptModel()) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " can not parse invalid script");
            }
            if (basicCounter.CounterScript.GetNumStacks() > 1) {
                throw new InvalidOperationException(MethodBase.GetCurrentMethod().Name
                    + " can not process more than one stack");
            }
            List<CounterScriptStack> stackList = basicCounter.CounterScript.GetAllStacks();
            CounterScriptStack firstAndOnlyStack = stackList[0];


            //Validated the script lets process it
            List<CounterScriptOperand> opList = firstAndOnlyStack.GetOperandsByType(CounterScriptOperand.OP.L);
            BasicCounterParserInfo pInfo = new BasicCounterParserInfo();
            pInfo.CounterName = basicCounter.CounterName;
            // Only the first L operand is taken. A stack with no L operand makes this indexing
            // throw.
            pInfo.LineNumber = opList[0].OperandIndex;
            return pInfo;            
        }
    }//End BasicCounterParser
}
