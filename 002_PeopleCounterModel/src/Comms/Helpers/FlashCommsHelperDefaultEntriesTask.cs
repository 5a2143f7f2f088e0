using DorlaTia.BlackfinCore;

namespace PeopleCounterModel.Comms.Helpers {
    internal partial class FlashCommsHelperDefaultEntriesTask : IFlashCommsHelperTask{

    }
}
