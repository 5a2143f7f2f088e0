/*
 * Task that fetches a unit's world information in the standard or extended form chosen at
 * construction.
 */
using System;
using DorlaTia.BlackfinCore;

namespace JaldeRix.CommsTaskSystem.CommsTasks
{
    class GetWorldInfoCommsTask : ICommsTask
    {
        public string TaskName { get; set; }
        /// <summary>
        /// Fixed for the task's lifetime, since only the constructor sets it.
        /// </summary>
        protected GetWorldInfoType WorldInfoType;

        // enum to distinguish between getting old fashion world info 0x0F , and the new details version 0x1F
        public enum GetWorldInfoType
        {
            STANDARD, EXTENDED
        }

        public GetWorldInfoCommsTask( GetWorldInfoType type )
        {
            WorldInfoType = type;
            TaskName = "GetWorldInfoCommsTask";
        }

        public bool ExecuteTask(VirtualBlackfin vbf)
        {
            if (vbf == null)
            {
                throw new ArgumentNullException("GetWorldInfoCommsTask ExecuteTask vbf null");
            }

            // download world position    
            switch (WorldInfoType)
            {
                case GetWorldInfoType.STANDARD:
                    return vbf.WriteWorldInfo();
                    
                case GetWorldInfoType.EXTENDED:
                    return vbf.WriteWorldInfoExtended();
                    
                // Reached only by an enum value outside the two named ones, e.g. a cast integer.
                // The task then reports false, which a manager records as a failed step.
                default:
                    break;
            }

            return false;
        }
    }
}
