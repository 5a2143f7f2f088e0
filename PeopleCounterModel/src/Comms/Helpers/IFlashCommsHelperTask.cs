/*
 * Interface pairing a boolean ExecuteTask over a payload with a string FailureReason.
 */
namespace PeopleCounterModel.Comms.Helpers
{
    interface IFlashCommsHelperTask
    {
        bool ExecuteTask(FlashCommsHelperPayload payLoad);
        string FailureReason();
    }
}
