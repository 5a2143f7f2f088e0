using System;
using DorlaTia.BlackfinCore;
using System.Reflection;
namespace PeopleCounterModel.Comms.Helpers {
    /// <summary>
    /// Task for processing Flash Table Write Flash
    /// </summary>
    internal class FlashCommsHelperWriteFlashTask : IFlashCommsHelperTask {
        
        /// <summary>
        /// Executes the process Write Flash Entires tasks
        /// </summary>
        /// <param name="payLoad"><see cref="FlashCommsHelperPayload" /> </param>
        /// <returns></returns>
        public bool ExecuteTask(FlashCommsHelperPayload payLoad) {
            // This commits the current table on each VBF to flash, so it belongs after any set or
            // reset task in the queue.
            if (payLoad == null) {
                throw new ArgumentNullException("payLoad", MethodBase.GetCurrentMethod().Name
                    + " payLoad can not be null");
            }

            //Loop through VBFs and process each one
            foreach (VirtualBlackfin vbf in payLoad.VBFs) {
                // The first failing write stops the loop, and later VBFs keep their previous flash
                // contents.
                if (!vbf.WriteFlashWriteTable()) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the message if the task fails
        /// </summary>
        /// <returns></returns>
        public string FailureReason() {
            return "Write flash failed";
        }
    }
}
