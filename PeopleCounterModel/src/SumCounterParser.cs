/*
 * Builds, rewrites and reads back summation counters whose script holds one stack per source
 * counter: a C operand carrying that counter's index, followed by OP_MINUS when the counter is
 * subtracted. CreateSumCounter validates a SumCounterParserInfo, claims a free disabled counter
 * from the CountersModel and fills it through ModifySumCounter. ModifySumCounter builds all new
 * stacks first and rewrites the counter only if the model's persistent-state operator total stays
 * under 64. ExtractSumCounterInformation reverses this, turning each stack back into a counter
 * reference and a subtraction flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeopleCounterModel
{
    internal static class SumCounterParser
    {
        /// <summary>
        /// Returns the reconfigured counter, or null when the model has no free disabled counter,
        /// so callers must handle null.
        /// </summary>
        internal static IndividualCounterModel CreateSumCounter(CountersModel model, SumCounterParserInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info", MethodInfo.GetCurrentMethod().Name + " info can not be null");
            }
            if (model == null)
            {
                throw new ArgumentNullException("model", MethodInfo.GetCurrentMethod().Name + " model can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " info.CounterName can not be null or empty");
            }
            // IsNullOrEmpty already rejected null and ""; this second check catches names made
            // only of whitespace, such as "   ".
            if (String.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " info.CounterName can not be null or white space");
            }
            if (info.CounterList.Count < 1)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " must be at least one counter");
            }
            IndividualCounterModel counter = model.GetFreeDisabledCounter();
            if (counter != null)
            {
                ModifySumCounter(model, counter, info);
                return counter;
            }
            return null;
        }
        /// <summary>
        /// Repeats the info checks so it can also be called directly on an existing counter.
        /// </summary>
        internal static void ModifySumCounter(CountersModel model, IndividualCounterModel counterToModify, SumCounterParserInfo info)
        {
            if (counterToModify == null)
            {
                throw new ArgumentNullException("counterToModify", MethodInfo.GetCurrentMethod().Name + " counterToModify can not be null");
            }
            if (info == null)
            {
                throw new ArgumentNullException("info", MethodInfo.GetCurrentMethod().Name + " info can not be null");
            }
            if (String.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " info.CounterName can not be null or empty");
            }
            if (String.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " info.CounterName can not be null or white space");
            }
            if (info.CounterList.Count < 1)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " must be at least one counter");
            }
            // The counter's current script is about to be replaced, so its persistent-state
            // operators are taken out of the model total in the budget check below.
            int orgStateOps = counterToModify.CounterScript.TotalPersistantStateOperatorCount();

            int stateOpsOnStacks = 0;
            List<CounterScriptStack> stackList = new List<CounterScriptStack>();
            foreach (var counter in info.CounterList)
            {
                // Each stack refers to one source counter by its CounterIndex; OP_MINUS is pushed
                // only when Subtraction is true.
                CounterScriptStack stack = new CounterScriptStack();
                stack.PushOperand(new CounterScriptOperand()
                {
                    OperandType = CounterScriptOperand.OP.C,
                    OperandIndex = counter.CounterModel.CounterIndex
                });
                if (counter.Subtraction == true)
                {
                    stack.PushOperator(new CounterScriptOperator()
                    {
                        Operator = CounterScriptOperatorType.OP_MINUS
                    });
                }
                stackList.Add(stack);
                stateOpsOnStacks += stack.TotalPersistantStateOperatorCount();
            }

            // Projected total = model total - this counter's old count + the new stacks' count,
            // and it must stay below 64: model 60, old 10 and new 12 give 62, which is accepted,
            // while new 16 gives 66 and throws.
            if (model.GetTotalPersistantOperators() - orgStateOps + stateOpsOnStacks < 64)
            {
                counterToModify.CounterType = AvailableCounterTypes.SUMMATION;
                counterToModify.CounterName = info.CounterName;

                // The script is cleared only after the budget check passes, so a rejected change
                // leaves the counter's type, name and script untouched.
                counterToModify.CounterScript.ResetScriptModel();
                foreach (var stack in stackList)
                {
                    counterToModify.CounterScript.AddCounterScriptStack(stack);
                }
            }
            else
            {
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }
        }

        internal static SumCounterParserInfo ExtractSumCounterInformation(CountersModel model, IndividualCounterModel counter)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model", MethodInfo.GetCurrentMethod().Name + " model can not be null");
            }
            // Refuses to read the counter unless every counter in the model validates and this one
            // is a summation counter with a valid script.
            if (model.ValidateAllCounters() == false)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " model invalid");
            }
            if (counter == null)
            {
                throw new ArgumentNullException("counter", MethodInfo.GetCurrentMethod().Name + " counter can not be null");
            }
            if (counter.CounterScript == null)
            {
                throw new NullReferenceException(MethodInfo.GetCurrentMethod().Name + " counter script can not be null");
            }
            if (counter.CounterType != AvailableCounterTypes.SUMMATION)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " not a summation counter");
            }
            if (counter.CounterScript.CheckScriptModel() == false)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " can not parse invalid script");
            }
            SumCounterParserInfo info = new SumCounterParserInfo();
            List<CounterScriptStack> stackList = counter.CounterScript.GetAllStacks();
            foreach (var stack in stackList)
            {
                SumCounterParserInfo.CounterGroup group = new SumCounterParserInfo.CounterGroup();

                // Takes the first C operand of each stack, the layout ModifySumCounter produces; a
                // stack with no C operand would make [0] throw.
                CounterScriptOperand operand = stack.GetOperandsByType(CounterScriptOperand.OP.C)[0];
                // CounterModel can be null when no counter in the model has that index.
                group.CounterModel = GetMatchingIndividualCounterModelByIndex(model, operand.OperandIndex);

                // Any OP_MINUS in the stack marks the source counter as subtracted.
                if (stack.OperatorTypeCount(CounterScriptOperatorType.OP_MINUS) > 0)
                {
                    group.Subtraction = true;
                }
                else
                {
                    group.Subtraction = false;
                }
                info.CounterList.Add(group);
            }
            // The name is copied after the loop, so a stack that throws leaves no partial result
            // returned.
            info.CounterName = counter.CounterName;
            return info;
        }

        /// <summary>
        /// A linear scan that returns the first counter with a matching CounterIndex, or null; it
        /// revalidates the whole model on each call, which happens once per stack during
        /// extraction.
        /// </summary>
        private static IndividualCounterModel GetMatchingIndividualCounterModelByIndex(CountersModel model, int index)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model", MethodInfo.GetCurrentMethod().Name + " model can not be null");
            }
            if (model.ValidateAllCounters() == false)
            {
                throw new InvalidOperationException(MethodInfo.GetCurrentMethod().Name + " model invalid");
            }
            foreach (var counter in model.Counters)
            {
                if (counter.CounterIndex == index)
                {
                    return counter;
                }
            }
            return null;
        }
    }
}
