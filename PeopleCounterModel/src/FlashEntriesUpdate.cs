/*
 * Groups a VirtualBlackfin, a list of them, flash entries and a list of ushort values into one
 * settable object with no behaviour.
 */
using DorlaTia.BlackfinCore;
using System.Collections.Generic;

#pragma warning disable CS1591

namespace PeopleCounterModel
{
    public class FlashEntriesUpdate
    {
        internal VirtualBlackfin VBF { get; set; }
        internal List<VirtualBlackfin> VBFS { get; set; }
        internal List<BlackfinFlashEntry> Entries { get; set; }
        internal List<ushort> UEntries { get; set; }
    }
#pragma warning restore CS1591
}
