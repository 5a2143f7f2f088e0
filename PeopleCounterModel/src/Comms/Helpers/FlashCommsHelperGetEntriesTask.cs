using System;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;
using System.Collections.ObjectModel;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
namespace PeopleCounterModel.Comms.Helpers { 
    /// <summary>
    /// Get Flash Entires task
    /// </summary>
    internal class FlashCommsHelperGetEntriesTask : IFlashCommsHelperTask {

        /// <summary>
        /// Executes the process Get Entires tasks
        /// </summary>
        /// <param name="payLoad"><see cref="FlashCommsHelperPayload" /> </param>
        /// <returns></returns>
        public bool ExecuteTask(FlashCommsHelperPayload payLoad) {
            if (payLoad == null) {
                throw new ArgumentNullException("payLoad", MethodBase.GetCurrentMethod().Name
                    + " payLoad can not be null");
            }
            ObservableCollection<BlackfinFlashEntry> flashTable;
            //Loop through VBFs and process each one
            foreach (VirtualBlackfin vbf in payLoad.VBFs) {
                //Convert the List to an ObservableCollection
                flashTable = new ObservableCollection<BlackfinFlashEntry>();
                // A fresh collection is built for each VBF, so one VBF's changes to its table
                // cannot reach the next VBF. The entry objects themselves are still shared.
                foreach (BlackfinFlashEntry entry in payLoad.FlashEntries) {
                    flashTable.Add(entry);
                }

                // The first failing VBF ends the task with false, and the VBFs after it are not
                // processed.
                if (!vbf.WriteGetFlashTableEntries(flashTable)) {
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
            return "Get flash entries failed";
        }

    }//End FlashCommsHelperGetEntriesTask
}
