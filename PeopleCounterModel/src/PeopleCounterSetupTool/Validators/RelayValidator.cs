using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Validators
{
    /// <summary>
    /// A relay network needs exactly one relay master: the unit whose detect flag is 1. CAN IO
    /// modules take no part, as in SetRelayMasterHelper and the relay node dialog. A unit without
    /// a detect flag entry cannot be given one (setting a master reads every flag's value).
    /// </summary>
    static class RelayValidator
    {
        // PASS is 0: page.xaml.cs compares the result with 0.
        public enum RELAY_CHECK_RESULT { PASS = 0, NO_DETECT_FLAG, NO_MASTER, MULTIPLE_MASTERS }

        public static bool RelayUnitsPresent(IEnumerable<VirtualBlackfin> units)
        {
            return units.Any(vbf => vbf.Board == VirtualBlackfin.BoardStrings.RELAY);
        }

        public static RELAY_CHECK_RESULT CheckRelayRulesHelper(IEnumerable<VirtualBlackfin> units)
        {
            var flags = units.Where(vbf => !vbf.IsCANIOModule()).Select(vbf => vbf.FlashTable.DetectFlag).ToList();
            if (flags.Any(flag => flag == null))
            {
                return RELAY_CHECK_RESULT.NO_DETECT_FLAG;
            }
            int masters = flags.Count(flag => flag == 1);
            if (masters == 0)
            {
                return RELAY_CHECK_RESULT.NO_MASTER;
            }
            return masters == 1 ? RELAY_CHECK_RESULT.PASS : RELAY_CHECK_RESULT.MULTIPLE_MASTERS;
        }
    }
}
