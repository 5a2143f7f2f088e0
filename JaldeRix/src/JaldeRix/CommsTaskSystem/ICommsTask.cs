/*
 * Contract for a named task that runs against a VirtualBlackfin and returns a bool.
 */
namespace JaldeRix.CommsTaskSystem
{
    using DorlaTia.BlackfinCore;

    internal interface ICommsTask
    {
        bool ExecuteTask(VirtualBlackfin vbf);

        string TaskName { get; set; }
    }
}
