/*
 * Runs a step-by-step setup wizard over the units of a connected device. Each step starts an
 * asynchronous job on WizardWorkerHelper, and its completion callback does one of two things: it
 * moves straight to the next step, or it raises an event and stores the follow-up in NextAction,
 * PreviousAction or RetryAction for the UI to trigger through Next, Previous or Retry. The main
 * path runs in this order: ping the bus, read every flash table (walking units to set IDs when raw
 * validation fails), check build and protocol versions, check relay rules and topology, scan and
 * validate one group, and walk its units for positioning. After that it saves, makes settings
 * permanent, rereads the group and resets device logs before the summary. Validation messages
 * collect in shared warning and error lists exposed through Warnings and Errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DorlaTia.BlackfinCore;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.Validators;
using PeopleCounterModel;
namespace PeopleCounterSetupTool.Models
{
    /// <summary>
    /// The events below are invoked without null checks, so the UI must subscribe to each event
    /// that a reachable step raises before RunWizard is called. Otherwise that step throws when it
    /// raises the event.
    /// </summary>
    internal class WizardModel
    {

        public delegate void PingCompleteHandler(bool success);
        public delegate void CommsFailHandler(string errorcode);
        public delegate void UnitUpdatedHandler(byte index);
        public delegate void StringErrorHandler(string error);
        /// <summary>
        /// The bool is true when raised from the initial group scan in GetGroupDeviceLogs, and
        /// false when raised from the unit-ID walk or from the validation after positioning.
        /// </summary>
        public delegate void VerifyGroupFailHandler(WorldValidator.VALIDATION_RESULT result, bool scan);


        public event UnitUpdatedHandler UpdateCurrentVirtualBlackfin;
        public event ProgressChangedEventHandler ProgressChanged;
        public event CommsFailHandler CommsFailEvent;
        public event UnitUpdatedHandler ConfigureIDEvent;
        public event UnitUpdatedHandler ConfigureUnitEvent;
        public event Action ConsistentWorldFailEvent;
        public event Action UniqueIDFailEvent;
        public event Action SummaryEvent;
        /// <summary>
        /// PingCompleteEvent and ErrorMessageWithVBFList are plain delegate fields rather than
        /// events, so any holder of this object can replace or invoke them.
        /// </summary>
        public PingCompleteHandler PingCompleteEvent;
        public event Action SavePassedEvent;
        public event Action GotGroupWorldInfoEvent;
        public event Action NoRelayMasterDetectedEvent;
        public event Action StartInitialCheckEvent;
        public event Action MultipleGroupsDetectedEvent;
        public StringErrorHandler ErrorMessageWithVBFList;
        public event Action VersionWarnEvent;
        public event Action StartSavingEvent;
        public event Action StartValidatingEvent;
        public event Action StartVerifyStateEvent;
        public event Action FatalErrorsPresentEvent;
        public event Action MixedNetworkDetectedEvent;
        public event Action MixedFirmwareDetectedEvent;
        public event Action NoDetectFlagEvent;
        public event VerifyGroupFailHandler GroupFailEvent;
        public event Action VerifyGroupSuccessfulEvent;
        public event Action ValidateGroupSuccessfulEvent;
        public event Action ScanCompletedPassedEvent;
        public event Action InvalidLensDetectedEvent;
        public event Action TopologyEpicFail;


        
        /// <summary>
        /// Runs the pending forward step once. Both actions are cleared before it runs, so a second
        /// click cannot repeat the step, and a step that sets no PreviousAction leaves CanPrevious
        /// false. The step then sets whatever navigation it needs.
        /// </summary>
        public void Next()
        {
            if (NextAction != null)
            {
                var temp = NextAction;

                NextAction = null;
                PreviousAction = null;

                temp();
            }
        }

        /// <summary>
        /// Mirrors Next: both actions are cleared before the backward step runs, so each step sets
        /// its own navigation again.
        /// </summary>
        public void Previous()
        {
            if (PreviousAction != null)
            {
                var temp = PreviousAction;

                PreviousAction = null;
                NextAction = null;

                temp();
            }
        }

        internal void Retry()
        {
            // RetryAction is cleared before the retry starts, so a step that fails again within
            // this call keeps the new RetryAction it sets.
            if (RetryAction != null)
            {
                var temp = RetryAction;

                RetryAction = null;

                temp();
            }
        }

        /// <summary>
        /// These tell the UI which buttons to enable. RetryAction is set only on a failed ping or
        /// just before CommsFailEvent is raised.
        /// </summary>
        public bool CanRetry => RetryAction != null;
        public bool CanNext => NextAction != null;
        public bool CanPrevious => PreviousAction != null;

        /// <summary>
        /// Pending continuations for Retry, Next and Previous; null means the action is
        /// unavailable.
        /// </summary>
        Action RetryAction;
        Action NextAction;
        Action PreviousAction;

        private PeopleCounterModelMain Model;
        private readonly WizardWorkerHelper m_wizardWorkerHelper = new WizardWorkerHelper();
        /// <summary>
        /// Serial numbers (flash entry 6) of units whose flash ID was 127 when shown in the unit-ID
        /// walk, with no duplicates. SetCounterStatus later checks the group master against this
        /// list. Cleared on each RunWizard.
        /// </summary>
        private List<int> _defaultUnitSerialNumbers = new List<int>();
        private List<string> m_warnings = new List<string>();
        private List<string> m_errors = new List<string>();
        /// <summary>
        /// When true, a clean group scan still leads to unit positioning instead of going straight
        /// to saving.
        /// </summary>
        private bool m_runFromMenu = false;

        public WizardModel(PeopleCounterModelMain model)
        {
            Model = model;

            // Worker progress is raised again as this model's ProgressChanged, keeping the
            // original sender.
            m_wizardWorkerHelper.ProgressEvent += (o, x) => { ProgressChanged(o, x); };
        }

        public void RunWizard()
        {
            // Every unit's LEDs are switched off so that no unit is left flashing from an earlier
            // walk.
            if (Model != null && Model.ConnectedDevice != null)
                foreach (var vbf in Model.ConnectedDevice.VirtualBlackfins)
                    vbf.WriteTurnOffLEDs();

            // Navigation is reset so that buttons from an earlier run cannot resume an old step.
            NextAction = null;
            RetryAction = null;
            PreviousAction = null;

            _defaultUnitSerialNumbers.Clear();

            // The bus is pinged first; on failure Retry runs the wizard again.
            m_wizardWorkerHelper.StartWritePing(Model.ConnectedDevice, (o, x) =>
            {
                // A ping counts as successful only with no error and a non-null result. On failure
                // no further step runs until Retry.
                bool success = x.Error == null && x.Result != null;
                if (!success)
                    RetryAction = RunWizard;
                PingCompleteEvent(success);
                if (success)
                    GetAllFlashTables();
            });
        }

        private void ConfigureUnitID(byte index)
        {
            // Only units with VideoMasterID 0 that are not tool devices and whose CanID is not 123
            // are walked. The query is lazy, so Count and ElementAt re-run the filter against the
            // current unit state on each call.
            var activeBlackfins = Model.ConnectedDevice.VirtualBlackfins.Where(vbf => vbf.FlashTable.VideoMasterID == 0 && vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL && vbf.CanID != 123);

            // An index past the last unit ends the walk. For example, with three units, Next from
            // index 2 calls index 3, which revalidates the raw model.
            if (index >= activeBlackfins.Count())
            {
                var world_result = WorldValidator.ValidateRawModel(Model.ConnectedDevice);
                if (world_result == WorldValidator.VALIDATION_RESULT.PASS)
                {
                    // The last unit shown (index - 1) is still flashing, so its LEDs are turned
                    // off before the IDs are written.
                    var vbf = activeBlackfins.ElementAt(index - 1);
                    if (vbf != null)
                        vbf.WriteTurnOffLEDs();

                    VerifyGroupSuccessfulEvent();
                    WriteIDs();
                }
                else
                {
                    // On failure, Next restarts the walk at the first unit.
                    NextAction = () => { ConfigureUnitID(0); };
                    GroupFailEvent(world_result, false);
                }
            }
            else
            {
                // The previously shown unit is dimmed so that only the current unit flashes.
                if (Model.CurrentVirtualBlackfin != null)
                {
                    Model.CurrentVirtualBlackfin.WriteTurnOffLEDs();
                }

                Model.CurrentVirtualBlackfin = activeBlackfins.ElementAt(index);

                // A unit still at flash ID 127 has its serial number recorded once, so
                // SetCounterStatus can check it against the group master later.
                if (Model.CurrentVirtualBlackfin.FlashTable.ID == 127)
                {
                    var UnitSerialNumber = FlashEntryHelpers.getLong(FlashEntryHelpers.FindFlashEntry(Model.CurrentVirtualBlackfin.FlashTable.FlashEntries, 6));
                    if (!_defaultUnitSerialNumbers.Contains(UnitSerialNumber))
                    {
                        _defaultUnitSerialNumbers.Add(UnitSerialNumber);
                    }
                }

                Model.CurrentVirtualBlackfin.WriteFlashLEDs();

                // Next and Previous each move one unit along. At index 0 no Previous is set, and
                // Next() has already cleared any old one.
                NextAction = () => { ConfigureUnitID((byte)(index + 1)); };

                if (index > 0)
                    PreviousAction = () => { ConfigureUnitID((byte)(index - 1)); };

                // The events are raised after navigation is set, so handlers already see the
                // correct CanNext and CanPrevious.
                UpdateCurrentVirtualBlackfin(index);
                ConfigureIDEvent(index);
            }
        }

        public bool RunFromMenu { get => m_runFromMenu; set => m_runFromMenu = value; }

        public List<string> Warnings
        {
            get { return m_warnings; }
        }

        public List<string> Errors
        {
            get { return m_errors; }
        }

        private void ConfigureGroupUnitPosition(byte index)
        {
            // Positioning covers the first Count - VideoUnits.Count indices. For example, 6 units
            // with 2 video units give a limit of 3, so indices 0 to 3 are shown and index 4 starts
            // validation.
            if (index > Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Count - Model.CurrentVirtualBlackfinGroup.VideoUnits.Count - 1)
            {
                WriteFlashSettingsForValidation(index);
            }
            else
            {
                Model.CurrentVirtualBlackfin = Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins[index];
                // A ValCam unit is skipped by moving on to the next index.
                if (Model.CurrentVirtualBlackfin.Board == "ValCam")
                {
                    ConfigureGroupUnitPosition((byte)(index + 1));
                    return;
                }
                Model.CurrentVirtualBlackfin.WriteFlashLEDs();

                // Both actions dim the current unit before moving. Model.CurrentVirtualBlackfin is
                // read when the action runs, and at that point it is still this unit.
                NextAction = () => { Model.CurrentVirtualBlackfin.WriteTurnOffLEDs(); ConfigureGroupUnitPosition((byte)(index + 1)); };

                if (index > 0)
                    PreviousAction = () => { Model.CurrentVirtualBlackfin.WriteTurnOffLEDs(); ConfigureGroupUnitPosition((byte)(index - 1)); };

                UpdateCurrentVirtualBlackfin(index);
                ConfigureUnitEvent(index);
            }
        }

        private void GetGroupDeviceLogs()
        {
            // Without a chosen group, the step raises MultipleGroupsDetectedEvent again and keeps
            // itself as Next, so the wizard cannot go on until a current group is set.
            if (Model.CurrentVirtualBlackfinGroup == null)
            {
                NextAction = GetGroupDeviceLogs;
                MultipleGroupsDetectedEvent();
                return;
            }

            // Every non-ValCam unit must use one of these four lenses. The first unit with another
            // lens raises InvalidLensDetectedEvent and ends the step without setting a Next or
            // Retry action.
            foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board != "ValCam"))
            {
                switch (vbf.FlashTable.Lens)
                {
                    case LensType.TRK_LENS_60:
                    case LensType.TRK_LENS_40:
                    case LensType.TRK_LENS_50:
                    case LensType.TRK_LENS_20:
                        break;
                    default:
                        InvalidLensDetectedEvent();
                        return;
                }
            }

            StartInitialCheckEvent();
            m_wizardWorkerHelper.StartGetGroupDeviceLogs(Model.CurrentVirtualBlackfinGroup, (o, e) =>
            {
                // A null result is treated as a comms failure, and Retry reruns the whole step,
                // including the lens check.
                if(e.Result == null)
                {
                    RetryAction = GetGroupDeviceLogs;
                    CommsFailEvent("GDL");
                }
                else if (NetworkValidator.CheckFullNetworkForErrors(Model.ConnectedDevice).Count() > 0)
                {
                    FatalErrorsPresentEvent();
                }
                else
                {
                    // The lists are cleared and refilled so that repeated scans do not pile up
                    // messages. ValidateHeightXAndY must run after the refill because it only
                    // appends to both lists.
                    m_errors.Clear();
                    m_warnings.Clear();
                    m_errors.AddRange(WorldValidator.ValidateGroupingModelErrors(Model));
                    m_warnings.AddRange(WorldValidator.ValidateGroupingModelWarnings(Model));
                    ValidateHeightXAndY();

                    if (m_errors.Count == 0)
                    {
                        // Even with no errors, a node list that does not match the master's ends
                        // the scan. The event is raised first, SetMastersNodeList is called after
                        // it, and Next leads to positioning.
                        if (WorldValidator.VerifyNodeList(Model.CurrentVirtualBlackfinGroup.Master, Model.CurrentVirtualBlackfinGroup.Nodes) == false)
                        {
                            NextAction = () => { ConfigureGroupUnitPosition(0); };

                            ConsistentWorldFailEvent();

                            Model.CurrentVirtualBlackfinGroup.SetMastersNodeList();
                        }
                        else
                        {
                            if (m_warnings.Count > 0)
                            {
                                NextAction = () => { ConfigureGroupUnitPosition(0); };

                                GroupFailEvent(WorldValidator.VALIDATION_RESULT.WARNING, true);
                            }
                            else
                            {
                                // A clean scan goes straight to saving unless the wizard was
                                // opened from the menu, in which case Next still walks unit
                                // positioning.
                                NextAction = () => { ConfigureGroupUnitPosition(0); };
                                if(!m_runFromMenu)
                                    NextAction = SaveVideoIDs;
                                ScanCompletedPassedEvent();
                            }
                        }
                    }
                    else
                    {
                        // With errors, Next always leads to positioning. The result passed tells
                        // the UI whether warnings were also found.
                        NextAction = () => { ConfigureGroupUnitPosition(0); };
                        if(m_warnings.Count > 0)
                        {
                            GroupFailEvent(WorldValidator.VALIDATION_RESULT.WARNING_AND_ERROR, true);
                        }
                        else
                        {
                            GroupFailEvent(WorldValidator.VALIDATION_RESULT.ERROR, true);
                        }
                        
                    }
                }
            });
        }

        /// <summary>
        /// Checks each non-ValCam unit's height, X and Y against its lens. A WARNING result adds a
        /// warning, and any other non-PASS result adds an error, each tagged with the unit's CanID.
        /// The three checks are independent, so one unit can add up to three messages. This method
        /// only appends, so callers clear the lists first.
        /// </summary>
        private void ValidateHeightXAndY()
        {
            foreach (var vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board != "ValCam"))
            {
                var heightResult = HeightValidator.ValidateHeight(vbf.FlashTable.Lens, vbf.FlashTable.Height);
                if (heightResult != HeightValidator.HEIGHT_VALIDATION_RESULT.PASS)
                {
                    if (heightResult == HeightValidator.HEIGHT_VALIDATION_RESULT.WARNING)
                        m_warnings.Add(WizardWarningAndErrorMessage.MessageWithOneUnit(WorldValidator.VALIDATION_RESULT.WARNING_HEIGHT, vbf.CanID));
                    else
                        m_errors.Add(WizardWarningAndErrorMessage.MessageWithOneUnit(WorldValidator.VALIDATION_RESULT.FAIL_HEIGHT, vbf.CanID));
                }

                var xResult = XValidator.ValidateX(vbf.FlashTable.Lens, vbf.FlashTable.X);
                if (xResult != XValidator.X_VALIDATION_RESULT.PASS)
                {
                    if (xResult == XValidator.X_VALIDATION_RESULT.WARNING)
                        m_warnings.Add(WizardWarningAndErrorMessage.MessageWithOneUnit(WorldValidator.VALIDATION_RESULT.WARNING_X, vbf.CanID));
                    else
                        m_errors.Add(WizardWarningAndErrorMessage.MessageWithOneUnit(WorldValidator.VALIDATION_RESULT.FAIL_X, vbf.CanID));
                }

                var yResult = YValidator.ValidateY(vbf.FlashTable.Lens, vbf.FlashTable.Y);
                if (yResult != YValidator.Y_VALIDATION_RESULT.PASS)
                {
                    if (yResult == YValidator.Y_VALIDATION_RESULT.WARNING)
                        m_warnings.Add(WizardWarningAndErrorMessage.MessageWithOneUnit(WorldValidator.VALIDATION_RESULT.WARNING_Y, vbf.CanID));
                    else
                        m_errors.Add(WizardWarningAndErrorMessage.MessageWithOneUnit(WorldValidator.VALIDATION_RESULT.FAIL_Y, vbf.CanID));
                }
            }
        }

        /// <summary>
        /// Reached when relay rules fail, and uses Model.CurrentVirtualBlackfin as the relay
        /// master. Without one, the step keeps itself as Next and raises the no-master event again.
        /// </summary>
        private void WriteRelaySettings()
        {
            if (Model.CurrentVirtualBlackfin == null)
            {
                NextAction = WriteRelaySettings;
                NoRelayMasterDetectedEvent();
                return;
            }

            StartSavingEvent();
            FlashEntriesUpdate mastersFlashEntriesUpdate = new FlashEntriesUpdate();
            List<FlashEntriesUpdate> flashEntriesUpdateList = new List<FlashEntriesUpdate>();

            // SetRelayMasterAllUnits fills the master's update and one update for each other unit.
            // The master's entry is placed first in the combined list that the worker writes.
            Model.SetRelayMasterAllUnits(Model.CurrentVirtualBlackfin, mastersFlashEntriesUpdate, flashEntriesUpdateList);
            List<FlashEntriesUpdate> allTheFlashEntriesInOneList = new List<FlashEntriesUpdate>();
            allTheFlashEntriesInOneList.Add(mastersFlashEntriesUpdate);
            foreach (FlashEntriesUpdate update in flashEntriesUpdateList)
            {
                allTheFlashEntriesInOneList.Add(update);
            }
            // The completion ignores the write result and rereads all flash tables, which restarts
            // the checks from raw-model validation.
            m_wizardWorkerHelper.StartSetRelayMaster(allTheFlashEntriesInOneList, (o, e) =>
            {
                GetAllFlashTables();
            });
        }

        /// <summary>
        /// Start of the check chain. It is reached after the ping, after IDs are written and after
        /// relay settings are saved, so raw-model validation runs on freshly read tables.
        /// </summary>
        private void GetAllFlashTables()
        {
            StartInitialCheckEvent();
            m_wizardWorkerHelper.StartGetAllFlashTableWorker(Model.ConnectedDevice, (o, x) =>
            {
                if (x.Result == null)
                {
                    RetryAction = GetAllFlashTables;
                    CommsFailEvent("AFT");
                }
                else if (WorldValidator.ValidateRawModel(Model.ConnectedDevice) != WorldValidator.VALIDATION_RESULT.PASS)
                {
                    NextAction = () => { ConfigureUnitID(0); };
                    UniqueIDFailEvent();
                }
                else
                {
                    GetAllBuildVersionsInitial();
                }
            });
        }

        private void GetAllBuildVersionsInitial()
        {
            StartInitialCheckEvent();
            m_wizardWorkerHelper.StartGetAllBuildVersions(Model.ConnectedDevice, (o, x) =>
            {
                // An error and a null result both count as a comms failure.
                if (x.Error != null || x.Result == null)
                {
                    RetryAction = GetAllBuildVersionsInitial;
                    CommsFailEvent("BV");
                }
                else if (NetworkValidator.IsMixedTypeNetwork(Model.ConnectedDevice))
                {
                    MixedNetworkDetectedEvent();
                }
                else if (Model.ConnectedDevice.VirtualBlackfins.All(vbf => BuildVersionValidator.VerifyNetworkPlatformVersion(vbf)))
                {
                    GetAllProtocolVersions();
                }
                else
                {
                    ErrorMessageWithVBFList(Translations.Resources.Translations.WIZARD_VERSION_NUMBER);
                }
            });
        }

        private void GetAllProtocolVersions()
        {
            StartInitialCheckEvent();
            m_wizardWorkerHelper.StartGetAllProtocolVersions(Model.ConnectedDevice, (o, x) =>
            {
                if (x.Error != null || x.Result == null)
                {
                    RetryAction = GetAllProtocolVersions;
                    CommsFailEvent("PV");
                }
                else if (Model.ConnectedDevice.VirtualBlackfins.Any(vbf => vbf.ProtocolVersion > 1))
                {
                    ErrorMessageWithVBFList(Translations.Resources.Translations.WIZARD_PROTOCOL_VERSION);
                }
                else
                {
                    GetTopology();
                }
             });
        }

        /// <summary>
        /// Reached after MakeAllPermenant. It rereads the group's flash tables before world info is
        /// read.
        /// </summary>
        private void GetGroupFlashTable()
        {
            StartSavingEvent();
            m_wizardWorkerHelper.StartGetGroupFlashTableWorker(Model.CurrentVirtualBlackfinGroup, (o, x) =>
            {
                if (x.Result == null)
                {
                    RetryAction = GetGroupFlashTable;
                    CommsFailEvent("GFT");
                }
                else
                {
                    GetGroupWorldInfo();
                }
            });
        }

        private void GetTopology()
        {
            // Relay checks run only when relay units are present; otherwise topology is read
            // directly.
            if (RelayValidator.RelayUnitsPresent(Model.ConnectedDevice.VirtualBlackfins))
            {
                // Relay units on both sides of the CAN IO build cannot share the relay settings.
                if (Model.ConnectedDevice.VirtualBlackfins.Where(vbf => vbf.DeviceType != VirtualBlackfin.DEVICE_TYPE_TOOL && !BuildVersionValidator.IsCANIOModule(vbf))
                    .Select(vbf => BuildVersionValidator.BuildRevisionGreaterThan(vbf, BuildVersionValidator.CANIOSupportMinBuildVersion)).Distinct().Count() > 1)
                {
                    MixedFirmwareDetectedEvent();
                    return;
                }
                var result = RelayValidator.CheckRelayRulesHelper(Model.ConnectedDevice.VirtualBlackfins);
                // A missing detect flag stops the wizard. Any other failed relay check offers
                // WriteRelaySettings as Next.
                if (result == RelayValidator.RELAY_CHECK_RESULT.NO_DETECT_FLAG)
                {
                    NoDetectFlagEvent();
                    return;
                }
                else if (result != RelayValidator.RELAY_CHECK_RESULT.PASS)
                {
                    NextAction = WriteRelaySettings;
                    NoRelayMasterDetectedEvent();
                    return;
                }
            }

            StartInitialCheckEvent();
            // Next is cleared before the topology read so that no earlier action stays available
            // while the read runs.
            NextAction = null;
            m_wizardWorkerHelper.StartGetTopology(Model.ConnectedDevice, (o, x) =>
            {
                if(x.Error != null || x.Result == null)
                {
                    RetryAction = GetTopology;
                    CommsFailEvent("T");
                }
                else
                {
                    // A false result from CreateVirtualBlackfinGroups ends the wizard in
                    // TopologyEpicFail.
                    if (Model.CreateVirtualBlackfinGroups())
                    {
                        // With several groups, Next goes to GetGroupDeviceLogs, which keeps asking
                        // until a current group is set.
                        if(Model.AllVirtualBlackfinGroups.Count > 1)
                        {
                            NextAction = GetGroupDeviceLogs;
                            MultipleGroupsDetectedEvent();
                        }
                        else
                        {
                            Model.SetCurrentActiveVirtualBlackfinGroup(Model.AllVirtualBlackfinGroups[0]);

                            // Two version checks run on the group's units. A unit failing the 321
                            // check stops the wizard. A unit that passes it but fails the 378
                            // check only warns, and GetGroupDeviceLogs is left as Next.
                            if (Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Any(vbf => !BuildVersionValidator.VerifyNetworkUnitVersion(vbf, 321)))
                            {
                                ErrorMessageWithVBFList(Translations.Resources.Translations.WIZARD_VERSION_NUMBER);
                            }
                            else
                            {
                                bool isVersionWarn = Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Any(vbf => !BuildVersionValidator.VerifyNetworkUnitVersion(vbf, 378));
                                if (isVersionWarn)
                                {
                                    NextAction = GetGroupDeviceLogs;
                                    VersionWarnEvent();
                                }
                                else
                                {
                                    GetGroupDeviceLogs();
                                }
                            }
                        }
                    }
                    else
                    {
                        TopologyEpicFail();
                    }
                }
            });
        }

        /// <summary>
        /// Runs after the unit-ID walk passes. The written IDs are confirmed by rereading every
        /// flash table, which re-enters the whole check chain.
        /// </summary>
        private void WriteIDs()
        {
            StartVerifyStateEvent();
            m_wizardWorkerHelper.StartWriteIDs(Model.ConnectedDevice, (o, x) =>
            {
                if (x.Result == null)
                {
                    RetryAction = WriteIDs;
                    CommsFailEvent("WI");
                }
                else
                {
                    GetAllFlashTables();
                }
            });
        }

        /// <summary>
        /// Last read of the save chain. On success the UI is told that world info was read, and
        /// then device logs are reset.
        /// </summary>
        private void GetGroupWorldInfo()
        {
            StartSavingEvent();
            m_wizardWorkerHelper.StartGetGroupWorldInfoWorker(Model.CurrentVirtualBlackfinGroup, (o, x) =>
            {
                if (x.Result == null)
                {
                    RetryAction = GetGroupWorldInfo;
                    CommsFailEvent("GWI");
                }
                else
                {
                    GotGroupWorldInfoEvent();
                    ResetDeviceLogs();
                }
            });
        }

        /// <summary>
        /// Validates the group after positioning. index is the first index past the positioned
        /// units, so the warnings-only Previous returns to the last positioned unit; for example,
        /// index 4 goes back to 3. The validation entries are written to every group unit, world
        /// info is reread, and the lists are rebuilt. Retry repeats both the write and the read
        /// with the same index.
        /// </summary>
        private void WriteFlashSettingsForValidation(int index)
        {
            StartValidatingEvent();
            m_wizardWorkerHelper.StartWriteSpecificFlashEntriesWorker(Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins, Model.ValidationFlashEntries(), (o, x) =>
            {
                if (x.Result == null)
                {
                    RetryAction = () => { WriteFlashSettingsForValidation(index); };
                    CommsFailEvent("WFT");
                }
                else
                {
                    m_wizardWorkerHelper.StartGetGroupWorldInfoWorker(Model.CurrentVirtualBlackfinGroup, (p, y) =>
                    {
                        if (y.Result == null)
                        {
                            RetryAction = () => { WriteFlashSettingsForValidation(index); };
                            CommsFailEvent("GWI");
                        }
                        else
                        {
                            // Here the error list is replaced by the validator's returned list
                            // instead of being refilled, so the Errors property returns this new
                            // list from now on.
                            m_errors.Clear();
                            m_warnings.Clear();
                            m_errors = WorldValidator.ValidateGroupingModelErrors(Model);
                            m_warnings.AddRange(WorldValidator.ValidateGroupingModelWarnings(Model));
                            ValidateHeightXAndY();

                            if (m_errors.Count > 0)
                            {
                                // Errors restart positioning from the first unit, and no Previous
                                // is set in this case.
                                NextAction = () => { ConfigureGroupUnitPosition(0); };
                                if (m_warnings.Count > 0)
                                {
                                    GroupFailEvent(WorldValidator.VALIDATION_RESULT.WARNING_AND_ERROR, false);
                                }
                                else
                                {
                                    GroupFailEvent(WorldValidator.VALIDATION_RESULT.ERROR, false);
                                }
                            }
                            else if (m_warnings.Count > 0)
                            {
                                PreviousAction = () => { ConfigureGroupUnitPosition((byte)(index - 1)); };
                                // Warnings alone still allow saving. StartSavingEvent is raised
                                // here because SaveVideoIDs does not raise it itself.
                                NextAction = () => { StartSavingEvent(); SaveVideoIDs(); };
                                GroupFailEvent(WorldValidator.VALIDATION_RESULT.WARNING, false);
                            }
                            else
                            {
                                NextAction = () => { StartSavingEvent(); SaveVideoIDs(); };
                                ValidateGroupSuccessfulEvent();
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Last device step. After success, Next clears itself and raises SummaryEvent, so the
        /// summary is reached once.
        /// </summary>
        private void ResetDeviceLogs()
        {
            StartSavingEvent();

            m_wizardWorkerHelper.StartResetDeviceLogs(Model.CurrentVirtualBlackfinGroup, (o, x) =>
            {
                if (x.Result == null)
                {
                    RetryAction = ResetDeviceLogs;
                    CommsFailEvent("RDL");
                }
                else
                {
                    NextAction = () => { NextAction = null; SummaryEvent(); };
                    SavePassedEvent();
                }
            });
        }

        /// <summary>
        /// Makes settings permanent on every unit of the connected device, not only on the current
        /// group, and then rereads the group's flash tables.
        /// </summary>
        private void MakeAllPermenant()
        {
            StartSavingEvent();
            m_wizardWorkerHelper.StartMakeAllPermWorker(Model.ConnectedDevice.VirtualBlackfins, (o, x) =>
            {
                if (x.Result == null)
                {
                    RetryAction = MakeAllPermenant;
                    CommsFailEvent("MP");
                }
                else
                {
                    GetGroupFlashTable();
                }
            });
        }

        /// <summary>
        /// SetVideoIDs runs on the group model before the worker writes to the video units, so
        /// Retry runs it again as well.
        /// </summary>
        private void SaveVideoIDs()
        {
            Model.CurrentVirtualBlackfinGroup.SetVideoIDs();
            m_wizardWorkerHelper.StartSaveVideoIDs(Model.CurrentVirtualBlackfinGroup.VideoUnits, (o, x) =>
            {
                if (x.Result == null)
                {
                    RetryAction = SaveVideoIDs;
                    CommsFailEvent("SVI");
                }
                else
                {
                    PermVideoIDs();
                }
            });
        }

        private void PermVideoIDs()
        {
            // With no video units, the permanent write is skipped and status handling runs
            // directly.
            if (Model.CurrentVirtualBlackfinGroup.VideoUnits.Count > 0)
            {
                m_wizardWorkerHelper.StartPermVideoIDs(Model.CurrentVirtualBlackfinGroup.VideoUnits, (o, x) =>
                {
                    if (x.Result == null)
                    {
                        RetryAction = PermVideoIDs;
                        CommsFailEvent("PVI");
                    }
                    else
                    {
                        SetCounterStatus();
                    }
                });
            }
            else
            {
                SetCounterStatus();
            }
        }

        /// <summary>
        /// Status is written only when a default-ID serial was recorded and the group master's
        /// serial (flash entry 6) is among them. For example, if serial 5012 was recorded at ID 127
        /// and that unit is now master, HandleDefaultIDStatus runs on it and its status is written
        /// before everything is made permanent. Every other path goes straight to MakeAllPermenant.
        /// </summary>
        private void SetCounterStatus()
        {
            if (_defaultUnitSerialNumbers.Count > 0)
            {
                int masterSerialNumber = FlashEntryHelpers.getLong(FlashEntryHelpers.FindFlashEntry(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.FlashEntries, 6));
                if (_defaultUnitSerialNumbers.Contains(masterSerialNumber))
                {
                    VirtualBlackfin master = Model.CurrentVirtualBlackfinGroup.Master;
                    Model.HandleDefaultIDStatus(master);

                    m_wizardWorkerHelper.WriteStatus(master, (a, b) =>
                        {
                            if (b.Result == null)
                            {
                                RetryAction = SetCounterStatus;
                                CommsFailEvent("WS");
                            }
                            else
                            {
                                MakeAllPermenant();
                            }
                        });
                }
                else
                {
                    MakeAllPermenant();
                }
            }
            else
            {
                MakeAllPermenant();
            }
        }
    }
}
