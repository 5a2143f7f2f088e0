using DorlaTia.BlackfinCore;

namespace JaldeRix.Utilities
{
    // The bar counter (the tool's own unit on the bus) reports the tool device type.
    enum DEVICE_TYPE : uint { Blackfin6500BarCounterPro = VirtualBlackfin.DEVICE_TYPE_TOOL }

    // CAN IDs with a set meaning: a unit not yet given an ID, and the ID the tool itself takes.
    enum CAN_IDS : byte { COUNTERPRO = 123, UNCONFIGURED = 127 }

    static class DebugExtensions
    {
        public static void d3ug(this string s) { System.Diagnostics.Debug.WriteLine(s); }
    }
}
