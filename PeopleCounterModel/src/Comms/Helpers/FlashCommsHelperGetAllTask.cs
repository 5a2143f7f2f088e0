using System;
using DorlaTia.BlackfinCore;
using System.Reflection;
namespace PeopleCounterModel.Comms.Helpers {
    /// <summary>
    /// Task for processing Flash Table Read Whole Table
    /// </summary>
    internal class FlashCommsHelperGetAllTask : IFlashCommsHelperTask {

        /// <summary>
        /// Executes the process Get Entiries tasks
        /// </summary>
        /// <param name="payLoad"><see cref="FlashCommsHelperPayload" /> </param>
        /// <returns></returns>
        public bool ExecuteTask(FlashCommsHelperPayload payLoad) {
            // FlashEntries is ignored here, because the whole table is requested from each VBF.
            if (payLoad == null) {
                throw new ArgumentNullException("payLoad", MethodBase.GetCurrentMethod().Name
                    + " payLoad can not be null");
            }

            //Loop through VBFs and process each one
            foreach (VirtualBlackfin vbf in payLoad.VBFs) {
                // The first VBF that fails ends the task, and later VBFs are not asked for their
                // table.
                if (!vbf.WriteGetFlashTable()) {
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
            return "Get all flash entries failed";
        }

    }//END FlashCommsHelperGetAllTask

}
