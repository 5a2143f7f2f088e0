using System;
using DorlaTia.BlackfinCore;
using System.Reflection;
namespace PeopleCounterModel.Comms.Helpers { 
    /// <summary>
    /// Task for processing Flash Table Set All Flash Entries To Default
    /// </summary>
    internal class FlashCommsHelperDefaultAllTask : IFlashCommsHelperTask {
           
        /// <summary>
        /// Executes the process Default All task
        /// </summary>
        /// <param name="payLoad"><see cref="FlashCommsHelperPayload" /> </param>
        /// <returns></returns>
        public bool ExecuteTask(FlashCommsHelperPayload payLoad) {
            // FlashEntries is ignored, because every entry on each VBF is reset.
            if (payLoad == null) {
                throw new ArgumentNullException("payLoad", MethodBase.GetCurrentMethod().Name
                    + " payLoad can not be null");
            }

            //Loop through VBFs and process each one
            foreach (VirtualBlackfin vbf in payLoad.VBFs) {
                // The first failing reset stops the loop, so some VBFs may be reset and others
                // not.
                if (!vbf.WriteFlashReset()) {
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
            return "Default all flash entries failed";
        }
    }                                                                              
}
