using System.Collections.Generic;
using System.Linq;
using DorlaTia.BlackfinCore;
using JaldeRix.Utilities;
using PeopleCounterModel;
using PeopleCounterSetupTool.Helpers;
using Group = PeopleCounterModel.VirtualBlackfinGroup;
using UnitPair = JaldeRix.Utilities.VirtualBlackfinGroup;

namespace PeopleCounterSetupTool.Validators
{
    /// <summary>
    /// Unit ID and position rules over the connected device and the current group. Group errors:
    /// units still on ID 127 (FAIL_UNCONFIGURED), IDs shared by units (FAIL_UNIQUE) and pairs of
    /// units within 14 cm of each other (FAIL_MINOVERLAP), judged by JaldeRix's checks; warnings
    /// are the group's own position checks (gap, too much overlap, separation).
    /// </summary>
    static class WorldValidator
    {
        public enum VALIDATION_RESULT
        {
            PASS = 0, FAIL_UNIQUE, FAIL_UNCONFIGURED, FAIL_MINOVERLAP,
            WARNING, ERROR, WARNING_AND_ERROR, WARNING_MAXOVERLAP, WARNING_SEPERATION, WARNING_GAP,
            WARNING_HEIGHT, WARNING_X, WARNING_Y, FAIL_HEIGHT, FAIL_X, FAIL_Y
        }

        /// <summary>
        /// The rules of BlackfinGroupFunctions.ValidateRawModel on the IDs stored in the flash
        /// tables, not the CAN IDs: the wizard's ID walk checks the IDs it has set before writing
        /// them. A unit still on 127 is reported before any clash; one on the tool's ID 123
        /// clashes with the tool. The tool itself is left out.
        /// </summary>
        public static VALIDATION_RESULT ValidateRawModel(BlackfinConnectionPoint conn)
        {
            var ids = conn.VirtualBlackfins.Where(vbf => vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL).Select(vbf => vbf.FlashTable.ID).ToList();
            if (ids.Contains(127)) return VALIDATION_RESULT.FAIL_UNCONFIGURED;
            return ids.Distinct().Count() != ids.Count || ids.Contains(123) ? VALIDATION_RESULT.FAIL_UNIQUE : VALIDATION_RESULT.PASS;
        }

        public static List<string> ValidateGroupingModelErrors(PeopleCounterModelMain model)
        {
            var errors = new List<string>();
            if (model.CurrentVirtualBlackfinGroup.CountUnconfiguredUnits() > 0)
            {
                errors.Add(WizardWarningAndErrorMessage.MessageWithNoUnits(VALIDATION_RESULT.FAIL_UNCONFIGURED));
            }
            foreach (byte id in DuplicateIDs(model))
            {
                errors.Add(WizardWarningAndErrorMessage.MessageWithOneUnit(VALIDATION_RESULT.FAIL_UNIQUE, id));
            }
            foreach (VirtualBlackfin[] pair in TooClose(model.CurrentVirtualBlackfinGroup))
            {
                errors.Add(WizardWarningAndErrorMessage.MessageWithTwoUnits(VALIDATION_RESULT.FAIL_MINOVERLAP, pair[0].CanID, pair[1].CanID));
            }
            return errors;
        }

        public static List<string> ValidateGroupingModelWarnings(PeopleCounterModelMain model)
        {
            return model.CurrentVirtualBlackfinGroup.CheckUnitPositions();
        }

        /// <summary>
        /// The first failure, in the order of the error list, then each unit's height, X and Y.
        /// </summary>
        public static VALIDATION_RESULT ValidateGroupingModelCounterConfigErrors(PeopleCounterModelMain model)
        {
            Group group = model.CurrentVirtualBlackfinGroup;
            if (group.CountUnconfiguredUnits() > 0) return VALIDATION_RESULT.FAIL_UNCONFIGURED;
            if (DuplicateIDs(model).Any()) return VALIDATION_RESULT.FAIL_UNIQUE;
            if (TooClose(group).Any()) return VALIDATION_RESULT.FAIL_MINOVERLAP;
            foreach (VirtualBlackfin vbf in group.AllVirtualBlackfins.Where(vbf => vbf.Board != VirtualBlackfin.BoardStrings.VALCAM))
            {
                if (HeightValidator.ValidateHeight(vbf.FlashTable.Lens, vbf.FlashTable.Height) == HeightValidator.HEIGHT_VALIDATION_RESULT.FAIL) return VALIDATION_RESULT.FAIL_HEIGHT;
                if (XValidator.ValidateX(vbf.FlashTable.Lens, vbf.FlashTable.X) == XValidator.X_VALIDATION_RESULT.FAIL) return VALIDATION_RESULT.FAIL_X;
                if (YValidator.ValidateY(vbf.FlashTable.Lens, vbf.FlashTable.Y) == YValidator.Y_VALIDATION_RESULT.FAIL) return VALIDATION_RESULT.FAIL_Y;
            }
            return VALIDATION_RESULT.PASS;
        }

        public static List<string> ValidateGroupingModelCounterConfigWarnings(PeopleCounterModelMain model)
        {
            return ValidateGroupingModelWarnings(model);
        }

        /// <summary>
        /// True when the master's stored node list holds the nodes' IDs, in any order.
        /// </summary>
        public static bool VerifyNodeList(VirtualBlackfin master, List<VirtualBlackfin> nodes)
        {
            return master.FlashTable.NodeList.OrderBy(id => id).SequenceEqual(nodes.Select(vbf => vbf.CanID).OrderBy(id => id));
        }

        private static IEnumerable<byte> DuplicateIDs(PeopleCounterModelMain model)
        {
            return model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Select(vbf => vbf.CanID).Distinct()
                .Where(id => BlackfinGroupFunctions.isDuplicateID(model.ConnectedDevice, id));
        }

        private static IEnumerable<VirtualBlackfin[]> TooClose(Group group)
        {
            var units = group.AllVirtualBlackfins;
            for (int i = 0; i < units.Count; i++)
            {
                for (int j = i + 1; j < units.Count; j++)
                {
                    var pair = new UnitPair();
                    pair.AddVirtualBlackfin(units[i]);
                    pair.AddVirtualBlackfin(units[j]);
                    if (pair.CheckMinimumOverlap() > 0)
                    {
                        yield return new[] { units[i], units[j] };
                    }
                }
            }
        }
    }
}
