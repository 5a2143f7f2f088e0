using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PeopleCounterModel
{
    /// <summary>
    /// Internal class used to organize parsed sequential lines
    /// </summary>
    internal class SeqCounterParserInfo
    {
        /// <summary>
        /// Gets or sets the name of the counter
        /// </summary>
        internal string CounterName { get; set; }

        /// <summary>
        /// Gets or sets the ordered list of count lines defining the sequential counter
        /// </summary>
        internal List<IndividualCountLineModel> LineList { get; set; }

        /// <summary>
        /// The line list starts empty. The counter creation methods need at least two lines.
        /// </summary>
        internal SeqCounterParserInfo()
        {
            LineList = new List<IndividualCountLineModel>();
            CounterName = string.Empty;
        }
    }

    /// <summary>
    /// Class used to create and parse sequential counters
    /// </summary>
    internal static class SeqCounterParser
    {
        /// <summary>
        /// Creates a Sequential counter and adds it to the model
        /// </summary>
        /// <param name="model">The <see cref="CountersModel">CountersModel</see>  that specifies the model to modify</param>
        /// <param name="info"><see cref="SeqCounterParserInfo">SeqCounterParserInfo</see> class containing information about the counter creation</param>
        /// <returns>The new <see cref="IndividualCounterModel">IndividualCounterModel</see> disabled counter that was found in the passed model</returns>
        internal static IndividualCounterModel CreateSeqCounter(CountersModel model, SeqCounterParserInfo info)
        {
            // Check the inputs
            if (info == null)
            {
                throw new ArgumentNullException("info", string.Format("{0} info can not be null", MethodInfo.GetCurrentMethod().Name));
            }
            if (model == null)
            {
                throw new ArgumentNullException("model", string.Format("{0} model can not be null", MethodInfo.GetCurrentMethod().Name));
            }
            if (string.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(string.Format("{0} info.CounterName can not be null or empty", MethodInfo.GetCurrentMethod().Name));
            }
            if (string.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(string.Format("{0} info.CounterName can not be null or white space", MethodInfo.GetCurrentMethod().Name));
            }
            // A sequence needs at least two lines, since the first THEN joins two of them.
            if (info.LineList.Count < 2)
            {
                throw new InvalidOperationException(string.Format("{0} must be at least two lines",MethodInfo.GetCurrentMethod().Name));
            }

            // Make sure the model actually has a free counter to use
            IndividualCounterModel counter = model.GetFreeDisabledCounter();
            if (counter != null)
            {
                // Modifty the found counter
                ModifySeqCounter(model, counter, info);
                return counter;
            }

            return null;
        }

        /// <summary>
        /// Modifies a <see cref="IndividualCounterModel">IndividualCounterModel</see> to be a sequential counter
        /// </summary>
        /// <param name="model">The <see cref="CountersModel">CountersModel</see>  that specifies the model to modify</param>
        /// <param name="counterToModify">The <see cref="IndividualCounterModel">IndividualCounterModel</see> to modify</param>
        /// <param name="info"><see cref="SeqCounterParserInfo">SeqCounterParserInfo</see> class containing information about the counter modification</param>
        internal static void ModifySeqCounter(CountersModel model, IndividualCounterModel counterToModify, SeqCounterParserInfo info)
        {
            // Check the inputs
            if (counterToModify == null)
            {
                throw new ArgumentNullException("counterToModify", string.Format("{0} counterToModify can not be null", MethodInfo.GetCurrentMethod().Name));
            }
            if (info == null)
            {
                throw new ArgumentNullException("info", string.Format("{0} info can not be null", MethodInfo.GetCurrentMethod().Name));
            }
            if (string.IsNullOrEmpty(info.CounterName))
            {
                throw new InvalidOperationException(string.Format("{0} info.CounterName can not be null or empty", MethodInfo.GetCurrentMethod().Name));
            }
            if (string.IsNullOrWhiteSpace(info.CounterName))
            {
                throw new InvalidOperationException(string.Format("{0} info.CounterName can not be null or white space", MethodInfo.GetCurrentMethod().Name));
            }
            if (info.LineList.Count < 2)
            {
                throw new InvalidOperationException(string.Format("{0} must be at least two lines", MethodInfo.GetCurrentMethod().Name));
            }

            // Get a count of the current state operators
            int defaultStateOP = counterToModify.CounterScript.TotalPersistantStateOperatorCount();

            // Actually build the sequential counter script
            // Note: The CounterScriptStack operation order is opposite of how the script is parsed
            // operands are loaded into the stack in the opposite order to how they are parsed

            // Push the two intial operands (The one associated with the THEN operand at the bottom
            // of the stack
            CounterScriptStack counterStack = new CounterScriptStack();
            // For lines A, B, C this builds "LA,LB,T,LC,T,G,*;", which is a left nested chain of
            // THEN operators over the lines in order.
            counterStack.PushOperand(new CounterScriptOperand
            {
                OperandType = CounterScriptOperand.OP.L,
                OperandIndex = info.LineList[0].Index
            });
            counterStack.PushOperand(new CounterScriptOperand
            {
                OperandType = CounterScriptOperand.OP.L,
                OperandIndex = info.LineList[1].Index
            });
            counterStack.PushOperator(new CounterScriptOperator
            {
                Operator = CounterScriptOperatorType.OP_THEN
            });

            // Add the subsequent number elements and remaining THEN operators
            int lineListIndex = 2;
            while (lineListIndex < info.LineList.Count)
            {
                counterStack.PushOperand(new CounterScriptOperand
                {
                    OperandType = CounterScriptOperand.OP.L,
                    OperandIndex = info.LineList[lineListIndex].Index
                });
                counterStack.PushOperator(new CounterScriptOperator
                {
                    Operator = CounterScriptOperatorType.OP_THEN
                });
                lineListIndex++;
            }


            // Finalize the top of the stack
            counterStack.PushOperand(new CounterScriptOperand
            {
                OperandType = CounterScriptOperand.OP.G
            });
            counterStack.PushOperator(new CounterScriptOperator
            {
                Operator = CounterScriptOperatorType.OP_INT_MUL
            });

            // Make sure there are fewer than 64 current/expected states
            if (model.GetTotalPersistantOperators()-defaultStateOP+counterStack.TotalPersistantStateOperatorCount() < 64)
            {
                counterToModify.CounterType = AvailableCounterTypes.SEQUENTIAL;
                counterToModify.CounterName = info.CounterName;
                // The old script is cleared so that the counter ends up holding only this single
                // stack.
                counterToModify.CounterScript.ResetScriptModel();
                counterToModify.CounterScript.AddCounterScriptStack(counterStack);
            }
            else
            {
                throw new InvalidScriptStackException("Modifying script will exceed persistant state operators");
            }

        }

        /// <summary>
        /// Extracts the count line information from a sequnetial counter
        /// </summary>
        /// <param name="model">The <see cref="CountLinesModel">CountLinesModel</see> the counter belongs to</param>
        /// <param name="counter">The <see cref="IndividualCounterModel">IndividualCounterModel</see> sequential counter to extract the information from</param>
        /// <returns>A <see cref="SeqCounterParserInfo">SeqCounterParserInfo</see> instance containing information about the input sequential counter</returns>
        internal static SeqCounterParserInfo ExtractSeqCounterInformation(CountLinesModel model, IndividualCounterModel counter)
        {
            // Check the inputs
            if (model == null)
            {
                throw new ArgumentNullException("model", string.Format("{0} model can not be null", MethodInfo.GetCurrentMethod().Name));
            }
            if (counter == null)
            {
                throw new ArgumentNullException("counter", string.Format("{0} counter can not be null", MethodInfo.GetCurrentMethod().Name));
            }
            if (counter.CounterScript == null)
            {
                throw new NullReferenceException(string.Format("{0} counter script can not be null", MethodInfo.GetCurrentMethod().Name));
            }
            if (counter.CounterType != AvailableCounterTypes.SEQUENTIAL)
            {
                throw new InvalidOperationException(string.Format("{0} not a sequential line counter",MethodInfo.GetCurrentMethod().Name));
            }
            // Only a script that passes its model check is read back here.
            if (!counter.CounterScript.CheckScriptModel())
            {
                throw new InvalidOperationException(string.Format("{0} can not parse invalid script",MethodInfo.GetCurrentMethod().Name));
            }
            if (counter.CounterScript.GetNumStacks() > 1)
            {
                throw new InvalidOperationException(string.Format("{0} can not process more than one stack",MethodInfo.GetCurrentMethod().Name));
            }

            // First create a structure to hold the information about the sequential counter
            SeqCounterParserInfo info = new SeqCounterParserInfo();

            // Grab the first stack in the script, this is the only stack a sequential
            // counter can have to be valid
            List<CounterScriptStack> stackList = counter.CounterScript.GetAllStacks();

            // Get the first element in the counter script and parse out the rest
            CounterScriptStack stack = stackList[0];
            // GetOperandsByType returns the lines in script order, which is the sequence order set
            // by ModifySeqCounter.
            List<CounterScriptOperand> operandList = stack.GetOperandsByType(CounterScriptOperand.OP.L);

            // Add the operands form the script to the info structure.
            foreach (CounterScriptOperand op in operandList)
            {
                // The operand index is used directly as a position in CountLines, so the line list
                // must hold an entry at every index used.
                info.LineList.Add(model.CountLines[op.OperandIndex]);
            }

            info.CounterName = counter.CounterName;

            return info;
        }
    }
}
