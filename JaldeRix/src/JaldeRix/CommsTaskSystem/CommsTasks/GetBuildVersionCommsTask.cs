/*
 * Task that asks one unit for its build version and passes on the call's bool, so a false return
 * stops the manager's run as a FAIL; a null unit throws instead.
 */
using System;
using DorlaTia.BlackfinCore;

namespace JaldeRix.CommsTaskSystem.CommsTasks
{
    class GetBuildVersionCommsTask : ICommsTask
    {
        public string TaskName { get; set; }
        
        public GetBuildVersionCommsTask()
        {
            TaskName = "GetBuildVersionCommsTask";
        }

        public bool ExecuteTask(VirtualBlackfin vbf)
        {
            if (vbf == null)
            {
                throw new ArgumentNullException("GetBuildVersionCommsTask ExecuteTask vbf null");
            }

            return vbf.WriteGetBuildVersion(true);
        }
    }
}
