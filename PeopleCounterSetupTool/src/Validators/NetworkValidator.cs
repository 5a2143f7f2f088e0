using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;

namespace PeopleCounterSetupTool.Validators
{
    static class NetworkValidator
    {
        /// <summary>
        /// One entry per unit whose device log holds fatal errors (type bit 0x00800000, as the
        /// device log view counts them), each error written as the view writes it.
        /// </summary>
        public static IList<DeviceLogErrorCheckEntry> CheckFullNetworkForErrors(BlackfinConnectionPoint conn)
        {
            var units = new List<DeviceLogErrorCheckEntry>();
            foreach (VirtualBlackfin vbf in conn.VirtualBlackfins.Where(vbf => vbf.DeviceLog.Entries != null))
            {
                var errors = vbf.DeviceLog.Entries.Values.Where(log => (log.Type & 0x00800000) == 0x00800000)
                    .Select(log => Translations.Resources.Translations.FATAL_ERROR + " [0x" + log.Type.ToString("X") + "]").ToList();
                if (errors.Count > 0)
                {
                    units.Add(new DeviceLogErrorCheckEntry { CanID = vbf.CanID, BuildVersion = vbf.Build, ErrorStrings = errors });
                }
            }
            return units;
        }

        /// <summary>
        /// The board rules of a restore file: relay boards go with no CAN or IP board, and IP
        /// boards go with no CAN master. The tool's own unit is left out.
        /// </summary>
        public static bool IsMixedTypeNetwork(BlackfinConnectionPoint conn)
        {
            var boards = new HashSet<string>(conn.VirtualBlackfins.Where(vbf => vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL).Select(vbf => vbf.Board));
            bool ip = boards.Contains(VirtualBlackfin.BoardStrings.IP), canMaster = boards.Contains(VirtualBlackfin.BoardStrings.CAN_MASTER);
            if (boards.Contains(VirtualBlackfin.BoardStrings.RELAY))
            {
                return ip || canMaster || boards.Contains(VirtualBlackfin.BoardStrings.CAN_NODE);
            }
            return ip && canMaster;
        }
    }
}
