using System;
using DorlaTia.BlackfinCore;
using System.Reflection;
namespace PeopleCounterModel.Comms.Helpers {
    /// <summary>
    /// Task for processing Flash Table Set Entires
    /// </summary>
    internal class FlashCommsHelperSetEntriesTask : IFlashCommsHelperTask {

        /// <summary>
        /// Executes the process Set Entiries tasks
        /// </summary>
        /// <param name="payLoad"><see cref="FlashCommsHelperPayload" /> </param>
        /// <returns></returns>
        public bool ExecuteTask(FlashCommsHelperPayload payLoad) {
            // Each VBF in turn gets the same entries.
            if (payLoad == null) {
                throw new ArgumentNullException("payLoad", MethodBase.GetCurrentMethod().Name
                    + " payLoad can not be null");
            }
            
            //Loop through VBFs and process each one
            foreach (VirtualBlackfin vbf in payLoad.VBFs) {
                // The first VBF that fails stops the loop, and any VBFs after it are left
                // untouched.
                if (!vbf.WriteSetFlashTableEntries(payLoad.FlashEntries)) {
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
            return "Set Flash Entries failed";
        }

    }//End FlashCommsHelperSetEntriesTask
}
