using System.Linq;
using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Validators
{
    /// <summary>
    /// Comms IDs run from 1 to 120: 123 is the tool's own ID and 127 an unconfigured unit. With a
    /// connection point, the ID must also be free: no other unit, the tool aside, may have it as
    /// its CAN ID or as the ID stored in its flash table.
    /// </summary>
    static class IDValidator
    {
        public const short MinCommsID = 1;
        public const short MaxCommsID = 120;

        public static bool ValidateCommsID(VirtualBlackfin vbf, string text, out short id)
        {
            return short.TryParse(text, out id) && id >= MinCommsID && id <= MaxCommsID;
        }

        public static bool ValidateCommsID(BlackfinConnectionPoint bcp, VirtualBlackfin vbf, string text, out short id)
        {
            if (!ValidateCommsID(vbf, text, out id))
            {
                return false;
            }
            short newID = id;
            return !bcp.VirtualBlackfins.Any(other => other != vbf && other.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL &&
                                                      (other.CanID == newID || other.FlashTable.ID == newID));
        }
    }
}
