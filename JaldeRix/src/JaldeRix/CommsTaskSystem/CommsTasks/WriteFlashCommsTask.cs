/*
 * Task that asks one unit to write its flash table and returns that call's success flag; a null
 * unit throws ArgumentNullException.
 */
using System;
using DorlaTia.BlackfinCore;

namespace JaldeRix.CommsTaskSystem.CommsTasks
{
    class WriteFlashCommsTask : ICommsTask
    {
        public string TaskName { get; set; }

        public WriteFlashCommsTask()
        {
            TaskName = "WriteFlashCommsTask";
        }

        public bool ExecuteTask(VirtualBlackfin vbf)
        {
            if (vbf == null)
            {
                throw new ArgumentNullException("WriteFlashCommsTask ExecuteTask vbf null");
            }

            return vbf.WriteFlashWriteTable();
        }
    }
}
