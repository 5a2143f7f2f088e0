/*
 * Resets each payload flash entry to its default on each virtual Blackfin, as one FlashCommsHelper
 * step; the first failure returns false and skips the rest.
 */
using System;
using DorlaTia.BlackfinCore;
using System.Reflection;
namespace PeopleCounterModel.Comms.Helpers {
    internal partial class FlashCommsHelperDefaultEntriesTask : IFlashCommsHelperTask{

        public bool ExecuteTask(FlashCommsHelperPayload payLoad) {
            if (payLoad == null) {
                throw new ArgumentNullException("payLoad", MethodBase.GetCurrentMethod().Name
                    + " payLoad can not be null");
            }
            foreach (VirtualBlackfin vbf in payLoad.VBFs) {
                foreach (BlackfinFlashEntry entry in payLoad.FlashEntries) {
                    // Entries are matched by KeyID only; two devices with three entries make up to
                    // six resets.
                    if (!vbf.DefaultFlashEntry(entry.KeyID)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The text stays the same whichever device or entry failed.
        /// </summary>
        public string FailureReason() {
            return "Default flash entries failed";
        }
    }
}
