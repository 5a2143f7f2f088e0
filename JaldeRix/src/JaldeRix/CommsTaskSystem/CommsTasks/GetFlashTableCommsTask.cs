/*
 * Task that reads a unit's flash table, either the whole table or only a chosen list of entry IDs.
 */
using System;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;

namespace JaldeRix.CommsTaskSystem.CommsTasks
{
    class GetFlashTableCommsTask : ICommsTask
    {
        public string TaskName { get; set; }
        protected List<UInt16> FlashEntryIDs;

        public GetFlashTableCommsTask()
        {
            TaskName = "GetFlashTableCommsTask";
        }

        // allow user to download only specific flash ids
        public GetFlashTableCommsTask( List<UInt16> entryIds )
        {
            TaskName = "GetFlashTableCommsTask";
            // The list is kept by reference, so changes the caller makes before ExecuteTask runs
            // still apply.
            FlashEntryIDs = entryIds;
        }        

        public bool ExecuteTask(VirtualBlackfin vbf)
        {
            if (vbf == null)
            {
                throw new ArgumentNullException("GetFlashTableCommsTask ExecuteTask vbf null");
            }

            // A null or empty list falls back to reading the whole table, the same as the default
            // constructor.
            if ((FlashEntryIDs == null) || (FlashEntryIDs.Count == 0))
            {
                return vbf.WriteGetFlashTable();
            }
            else // specific flash entries requested
            {
                return vbf.WriteGetFlashTableEntrys(FlashEntryIDs, true);
            }
        }
    }
}
