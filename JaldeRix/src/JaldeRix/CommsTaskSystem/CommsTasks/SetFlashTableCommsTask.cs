/*
 * Task that writes flash table entries to a unit, either one given entry or a list of entry IDs.
 */
using System;
using System.Collections.Generic;
using DorlaTia.BlackfinCore;

namespace JaldeRix.CommsTaskSystem.CommsTasks
{
    class SetFlashTableCommsTask : ICommsTask
    {
        public string TaskName { get; set; }
        protected List<UInt16> FlashIDs;
        protected BlackfinFlashEntry FlashEntry;

        // constructor allowing us to write multiple entries                
        public SetFlashTableCommsTask( List<UInt16> flashIds)
        {
            TaskName = "SetFlashTableCommsTask";
            FlashIDs = flashIds;
        }

        // constructor allowing us to write a single item
        public SetFlashTableCommsTask( BlackfinFlashEntry flashentry)
        {
            TaskName = "SetFlashTableCommsTask";
            FlashEntry = flashentry;
        }
        

        public bool ExecuteTask(VirtualBlackfin vbf)
        {
            if (vbf == null)
            {
                throw new ArgumentNullException("SetFlashTableCommsTask ExecuteTask vbf null");
            }

            // The single entry wins if set, and each constructor fills only one of the two fields,
            // so just one path applies.
            if (FlashEntry != null)
            {
                return vbf.WriteSetFlashTableEntry(FlashEntry);
            }
            else if (FlashIDs != null && FlashIDs.Count != 0)
            {
                return vbf.WriteSetFlashTableEntrys(FlashIDs);
            }

            // A null or empty ID list leaves nothing to write, so the task returns false and a
            // manager's run ends as a failure.
            return false;
        }        
    }
}
