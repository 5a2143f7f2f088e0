/*
 * Backs the global counter configuration screen. Getters read the site, locale, log-interval,
 * time-zone and clock settings from the master unit of the model's current group. Setters write
 * them back, to every unit for most settings and to the master only for the time-zone ones, and
 * clear the Programmed flag. Reading, programming, making permanent and clearing count logs run on
 * background workers owned by a GlobalCounterConfigWorkerHelper. Their completion and progress
 * callbacks are re-raised as this class's events, where pass means the worker returned a non-null
 * result. A per-field validity array decides when UpdateProgrammedStatus may announce Programmed,
 * Permanent and Invalid, and GetUnitSettings resets it before reading the units.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;

using Global;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.Validators;
using JaldeRix;
using IxtaRia;
using DorlaTia;
using DorlaTia.BlackfinCore;
using Resources = Translations.Resources.Translations;

namespace PeopleCounterSetupTool.ViewModels
{
  public class GlobalConfigViewModel : PeopleCounterViewModelBase
  {
    #region Inner Classes
    /// <summary>
    /// Each value indexes m_validFields. NOT_USED and MAX_ENTRY are sentinels: MAX_ENTRY sizes the
    /// array at seven slots (0 to 6), and NOT_USED is passed to UpdateProgrammedStatus when only a
    /// recheck is wanted.
    /// </summary>
    private enum INVALID_FIELDS
    {
      NOT_USED = 0,
      SITE_NAME,
      SITE_ID,
      LOCALE_DESCRIPTION,
      LOG_INTERVAL,
      UNIT_TIME,
      TIME_ZONE,
      MAX_ENTRY
    }
    #endregion
    #region Delegates
    public delegate void UnitChangedDelegate(UnitOfMeasurement unit);
    internal delegate void GetFlashTableCompleteDelegate(bool pass);
    internal delegate void GetFlashTableProgressDelegate(int percent);
    internal delegate void ProgramWorkerCompleteDelegate(bool pass);
    internal delegate void ProgramWorkerProgressDelegate(int percent);
    internal delegate void PermanentWorkerCompleteDelegate(bool pass);
    internal delegate void PermanentWorkerProgressDelegate(int percent);
    internal delegate void ClearCountLogsCompleteDelegate(bool pass);
    internal delegate void ClearCountLogsProgressDelegate(int percent);
    #endregion

    #region Consts
    /// <summary>
    /// Inclusive bounds, in the units the flash table stores, that the LogInterval setter enforces.
    /// </summary>
    private const UInt32 MIN_LOG_INTERVAL = 60;
    private const UInt32 MAX_LOG_INTERVAL = 3600;
    #endregion

    #region Private Members
    /// <summary>
    /// A false entry marks a field whose last input failed validation. All entries start false, so
    /// AllFieldsValid returns false until GetUnitSettings sets every entry true.
    /// </summary>
    private Boolean[] m_validFields = new Boolean[(Int32)INVALID_FIELDS.MAX_ENTRY];
    /// <summary>
    /// Owns the background workers; this view model only starts them and listens to their
    /// callbacks.
    /// </summary>
    private PeopleCounterSetupTool.Helpers.GlobalCounterConfigWorkerHelper m_globalCounterConfigWorkerHelper = new PeopleCounterSetupTool.Helpers.GlobalCounterConfigWorkerHelper();

		/// <summary>
		/// Backing value for DateTimeValid; it is not stored on any unit.
		/// </summary>
		private Boolean m_dateTimeValid = false;
    #endregion

    #region Events
    /// <summary>
    /// Raised by the Unit setter after the global unit of measurement is replaced.
    /// </summary>
    public event UnitChangedDelegate UnitChanged;

    internal event GetFlashTableCompleteDelegate GetFlashTableCompleteEvent;

    internal event GetFlashTableProgressDelegate GetFlashTableProgressEvent;

    internal event ProgramWorkerCompleteDelegate ProgramWorkerCompleteEvent;

    internal event ProgramWorkerProgressDelegate ProgramWorkerProgressEvent;

    internal event PermanentWorkerCompleteDelegate PermanentWorkerCompleteEvent;

    internal event PermanentWorkerProgressDelegate PermanentWorkerProgressEvent;

    internal event ClearCountLogsCompleteDelegate ClearCountLogsCompleteEvent;

    internal event ClearCountLogsProgressDelegate ClearCountLogsWorkerProgressEvent;
    #endregion

    #region Constructors
    /// <summary>
    /// Registers one completion and one progress handler for each of the four worker types. This
    /// happens only here, so each callback is wired exactly once per view model.
    /// </summary>
    internal GlobalConfigViewModel(PeopleCounterModel.PeopleCounterModelMain model, DisplayDialogHandler handler) : base(model, handler)
    { 
      // Setup our event handlers for the background workers in this class
      m_globalCounterConfigWorkerHelper.AddCompleteHandler(GlobalCounterConfigWorkerHelper.WorkerType.GET_FLASH_TABLE, new RunWorkerCompletedEventHandler(GetFlashTableComplete));
      m_globalCounterConfigWorkerHelper.AddProgressHandler(GlobalCounterConfigWorkerHelper.WorkerType.GET_FLASH_TABLE, new ProgressChangedEventHandler(GetFlashTableProgress));
      m_globalCounterConfigWorkerHelper.AddCompleteHandler(GlobalCounterConfigWorkerHelper.WorkerType.PROGRAM_UNIT, new RunWorkerCompletedEventHandler(ProgramWorkerComplete));
      m_globalCounterConfigWorkerHelper.AddProgressHandler(GlobalCounterConfigWorkerHelper.WorkerType.PROGRAM_UNIT, new ProgressChangedEventHandler(ProgramWorkerProgress));
      m_globalCounterConfigWorkerHelper.AddCompleteHandler(GlobalCounterConfigWorkerHelper.WorkerType.PERMANENT_UNIT, new RunWorkerCompletedEventHandler(PermanentWorkerComplete));
      m_globalCounterConfigWorkerHelper.AddProgressHandler(GlobalCounterConfigWorkerHelper.WorkerType.PERMANENT_UNIT, new ProgressChangedEventHandler(PermanentWorkerProgress));
      m_globalCounterConfigWorkerHelper.AddCompleteHandler(GlobalCounterConfigWorkerHelper.WorkerType.CLEAR_COUNT_LOGS, new RunWorkerCompletedEventHandler(ClearCountLogsComplete));
      m_globalCounterConfigWorkerHelper.AddProgressHandler(GlobalCounterConfigWorkerHelper.WorkerType.CLEAR_COUNT_LOGS, new ProgressChangedEventHandler(ClearCountLogsProgress));
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Throws when there is no model. Otherwise it sets every validity flag to true, sentinel slot
    /// included, so earlier input failures stop blocking notifications, and then starts the read.
    /// Results arrive through GetFlashTableComplete.
    /// </summary>
    public void GetUnitSettings()
    {
      if (Model == null)
        throw new Exception("GlobalConfigViewModel GetUnitSettings Model null");

      for (Int32 i = 0; i < m_validFields.Length; i++)
        m_validFields[i] = true;
      m_globalCounterConfigWorkerHelper.StartGetFlashTableWorker(Model.CurrentVirtualBlackfinGroup);
    }

    /// <summary>
    /// Assigns each property to itself so that its setter runs with the value read from the master.
    /// This copies the master's site, locale, interval and clock settings to every unit, clears
    /// Programmed and repeats validation. For example, an empty stored site name makes the SiteName
    /// setter throw here. TimeZone runs before DaylightSavings, and its setter reads
    /// DaylightSavings back from the master, so the stored DST choice is carried over.
    /// </summary>
    protected void UpdateAllUnitsInfo()
    {
      TimeZone = TimeZone;
      DaylightSavings = DaylightSavings;
      LocaleDescription = LocaleDescription;
      LogInterval = LogInterval;
      SiteID = SiteID;
      SiteName = SiteName;
      UnitTime = UnitTime;
    }

    /// <summary>
    /// If any setter in UpdateAllUnitsInfo throws, the exception leaves this method before the
    /// program worker is started.
    /// </summary>
    public void ProgramUnits()
    {
      if (Model == null)
        throw new Exception("GlobalConfigViewModel ProgramUnits Model null");

      // Set the values of the VirtualBlackfins to reflect the GUI
      UpdateAllUnitsInfo();

      // Start the Worker
      m_globalCounterConfigWorkerHelper.StartProgramWorker(Model.CurrentVirtualBlackfinGroup);
    }

    /// <summary>
    /// Unlike ProgramUnits, this does not push the current field values to the units first; it
    /// starts the permanent worker on the group as it stands.
    /// </summary>
    public void PermanentUnits()
    {
      if (Model == null)
        throw new Exception("GlobalConfigViewModel PermanentUnits Model null");

      // Start the Worker
      m_globalCounterConfigWorkerHelper.StartPermanentWorker(Model.CurrentVirtualBlackfinGroup);
    }

    /// <summary>
    /// Only the master unit is handed to the worker, and each link of the chain to it is checked
    /// first.
    /// </summary>
    public void ClearCountLogs()
    {
      if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
        throw new Exception("GlobalConfigViewModel ClearCountLogs Model null");

      m_globalCounterConfigWorkerHelper.StartClearCountLogs(Model.CurrentVirtualBlackfinGroup.Master);
    }

    /// <summary>
    /// Counts units whose flash table is not marked programmed. For example, after a TimeZone edit
    /// in a three-unit group only the master is cleared, so this returns 1; after a SiteName edit
    /// it returns 3. The group itself is not null-checked.
    /// </summary>
    public Int32 NumberOfUnitsNotProgrammed()
    {
      Int32 count = 0;

      // Check params
      if (Model == null)
        throw new Exception("GlobalConfigViewModel NumberOfUnitsProgrammed Model null");

      foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
      {
        if (!vbf.FlashTable.Programmed)
          count++;
      }
      return count;
    }

    /// <summary>
    /// Same walk as NumberOfUnitsNotProgrammed, but counts units whose flash table is not marked
    /// permanent.
    /// </summary>
    public Int32 NumberOfUnitsNotPermanented()
    {
      Int32 count = 0;

      if (Model == null)
        throw new Exception("GlobalConfigViewModel NumberOfUnitsNotPermanented Model null");

      foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
      {
        if (!vbf.FlashTable.Permanent)
          count++;
      }
      return count;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Returns false at the first false entry, so one failed field, or a fresh instance before
    /// GetUnitSettings, is enough.
    /// </summary>
    private Boolean AllFieldsValid()
    {
      foreach (Boolean validField in m_validFields)
      {
        if (!validField)
          return false;
      }
      return true;
    }

    /// <summary>
    /// The null property name is meant to refresh every binding after new tables are loaded, not a
    /// single property.
    /// </summary>
    private void GetFlashTableComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if (GetFlashTableCompleteEvent != null)
        GetFlashTableCompleteEvent(e.Result != null);

      NotifyPropertyChanged(null);
    }

    private void GetFlashTableProgress(object sender, ProgressChangedEventArgs e)
    {
      if (GetFlashTableProgressEvent != null)
        GetFlashTableProgressEvent(e.ProgressPercentage);
    }

    /// <summary>
    /// NOT_USED changes no flag; it only lets Programmed, Permanent and Invalid be announced if
    /// every field is currently valid.
    /// </summary>
    private void ProgramWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if (ProgramWorkerCompleteEvent != null)
        ProgramWorkerCompleteEvent(e.Result != null);
      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
    }

    private void ProgramWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if (ProgramWorkerProgressEvent != null)
        ProgramWorkerProgressEvent(e.ProgressPercentage);
    }

    /// <summary>
    /// Same follow-up as after programming, since the worker may have changed the Permanent flags.
    /// </summary>
    private void PermanentWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if (PermanentWorkerCompleteEvent != null)
        PermanentWorkerCompleteEvent(e.Result != null);
      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
    }

    /// <summary>
    /// Only forwards the result; clearing count logs does not trigger any Programmed or Permanent
    /// refresh.
    /// </summary>
    private void ClearCountLogsComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if (ClearCountLogsCompleteEvent != null)
        ClearCountLogsCompleteEvent(e.Result != null);
    }

    private void PermanentWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if (PermanentWorkerProgressEvent != null)
        PermanentWorkerProgressEvent(e.ProgressPercentage);
    }

    private void ClearCountLogsProgress(object sender, ProgressChangedEventArgs e)
    {
      if (ClearCountLogsWorkerProgressEvent != null)
        ClearCountLogsWorkerProgressEvent(e.ProgressPercentage);
    }

    /// <summary>
    /// Marks the named field valid, skipping both sentinels, then announces the three status
    /// properties only if every field is valid. For example, after a rejected LogInterval, a
    /// successful SiteName edit sets only SITE_NAME true, so nothing is announced until a valid
    /// interval is entered or GetUnitSettings resets the array.
    /// </summary>
    private void UpdateProgrammedStatus(INVALID_FIELDS validFields)
    {
      if (validFields != INVALID_FIELDS.NOT_USED && validFields != INVALID_FIELDS.MAX_ENTRY)
        m_validFields[(Int32)validFields] = true;

      // Now if ALL fields are valid then we we should notify the change
      if (AllFieldsValid())
      {
        NotifyPropertyChanged("Programmed");
        NotifyPropertyChanged("Permanent");
        NotifyPropertyChanged("Invalid");
      }
    }

    /// <summary>
    /// Sets Programmed to true on every unit and marks the field invalid, then throws. The
    /// exception propagates out of the property setter that called this method, so none of that
    /// setter's writes happen.
    /// </summary>
    private void ThrowValidationException(INVALID_FIELDS invalidField, string errorMessage)
    {
      // Invalid the units
      foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
        vbf.FlashTable.Programmed = true;

      // Update the validations
      m_validFields[(Int32)invalidField] = false;
      // The field was just set false, so AllFieldsValid fails here; only the direct Programmed
      // notification on the next line fires.
      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
      NotifyPropertyChanged("Programmed");

      // Throw an exception
      throw new Exception(errorMessage);
    }

    #endregion
    /// <summary>
    /// Sets Programmed to true on every unit, so NumberOfUnitsNotProgrammed then returns 0 and
    /// Programmed reads true. Model and group are not null-checked.
    /// </summary>
    public void CancelDialog()
    {
      foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
        vbf.FlashTable.Programmed = true;
    }
    #region Public Properties

    /// <summary>
    /// Reads from the master only. A non-empty value is written to every unit. A null or empty
    /// value throws through ThrowValidationException. With no model, group or master, the setter
    /// silently does nothing.
    /// </summary>
    public string SiteName
    {
      get
      {
        if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
          return String.Empty;
        return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.SiteName;
      }
      set
      {
				if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
				{
					if (value != null && value != string.Empty)
					{
						foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
            {
              vbf.FlashTable.SiteName = value;
              vbf.FlashTable.Programmed = false;
            }
						NotifyPropertyChanged("SiteName");
            UpdateProgrammedStatus(INVALID_FIELDS.SITE_NAME);
					}
					else
					{
						ThrowValidationException(INVALID_FIELDS.SITE_NAME, Resources.VALIDATION_CC_SITE_NAME);
					}
				}
      }
    }

    /// <summary>
    /// False without a master; otherwise the result of BuildVersionValidator's check of the
    /// master's network unit version against 378.
    /// </summary>
    public Boolean TimeZoneSupported
    {
      get
      {
        if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
          return false;

        return BuildVersionValidator.VerifyNetworkUnitVersion(Model.CurrentVirtualBlackfinGroup.Master, 378);
      }
    }

    /// <summary>
    /// The getter converts the master's stored zone. The setter rebuilds the zone from the chosen
    /// value and writes it to the master only, so other units' tables are untouched.
    /// </summary>
    public IxtaRiaZoneInfo TimeZone
    {
      get
      {
        if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
          return null;

        return IxtaRiaZone.FromFlashTable(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.TimeZone);
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
        {
          IxtaRiaZone timeZone = new IxtaRiaZone(value);
          // Zones without DST support keep whatever ApplyDST the new IxtaRiaZone was created with,
          // and the current DaylightSavings value is not applied.
          if (timeZone.SupportsDST)
            timeZone.ApplyDST = DaylightSavings;
          Model.CurrentVirtualBlackfinGroup.Master.FlashTable.TimeZone = timeZone.ToFlashTable();
          Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed = false;
          UpdateProgrammedStatus(INVALID_FIELDS.TIME_ZONE);
          NotifyPropertyChanged("TimeZone");
          // DaylightSavings is read from the stored zone, so a new zone can change what it
          // returns.
          NotifyPropertyChanged("DaylightSavings");
        }

      }
    }

    /// <summary>
    /// Reads true when there is no master.
    /// </summary>
    public Boolean DaylightSavings
    {
      get
      {
        if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
          return true;

        return IxtaRiaZone.FromFlashTable(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.TimeZone).ApplyDST;
      }
      set
      {
        // If the stored zone does not support DST, the value is ignored, but the table is still
        // rewritten and the master's Programmed flag is still cleared.
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
        {
          IxtaRiaZone timeZone = IxtaRiaZone.FromFlashTable(Model.CurrentVirtualBlackfinGroup.Master.FlashTable.TimeZone);
          if (timeZone.SupportsDST)
            timeZone.ApplyDST = value;
          Model.CurrentVirtualBlackfinGroup.Master.FlashTable.TimeZone = timeZone.ToFlashTable();
          Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed = false;
          UpdateProgrammedStatus(INVALID_FIELDS.LOCALE_DESCRIPTION);
          NotifyPropertyChanged("DaylightSavings");
        }
      }
    }

    /// <summary>
    /// Same rules as SiteName: non-empty values go to every unit, and empty or null values throw.
    /// </summary>
    public string SiteID
    {
      get
      {
        if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
          return String.Empty;
        return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.SiteID;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
        {
					if (value != null && value != string.Empty)
          {
            foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
            {
              vbf.FlashTable.SiteID = value;
              vbf.FlashTable.Programmed = false;
            }
            NotifyPropertyChanged("SiteID");
            UpdateProgrammedStatus(INVALID_FIELDS.SITE_ID);
          }
					else
					{
						ThrowValidationException(INVALID_FIELDS.SITE_ID, Resources.VALIDATION_CC_SITE_ID);
					}
        }
      }
    }

    /// <summary>
    /// Same rules as SiteName, applied to the locale description of every unit.
    /// </summary>
    public string LocaleDescription
    {
      get
      {
        if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
          return String.Empty;
        return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.LocaleDescription;
      }
      set
      {
				if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
				{
					if (value != null && value != string.Empty)
          {
						foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
            {
              vbf.FlashTable.LocaleDescription = value;
              vbf.FlashTable.Programmed = false;
            }
            NotifyPropertyChanged("LocaleDescription");
            UpdateProgrammedStatus(INVALID_FIELDS.LOCALE_DESCRIPTION);
          }
					else
					{
						ThrowValidationException(INVALID_FIELDS.LOCALE_DESCRIPTION, Resources.VALIDATION_CC_LOCALE);
					}
        }
      }
    }

    /// <summary>
    /// A string so that raw text can be validated here. Text that TryParse rejects throws, as does
    /// a parsed value outside 60 to 3600. For example, "59" and "abc" throw, while "60" and "3600"
    /// are written to every unit.
    /// </summary>
    public string LogInterval
    {
      get
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
          return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.LogInterval.ToString();
        return "";
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
        {
          UInt32 logInterval = 0;
					if (UInt32.TryParse(value, out logInterval))
					{
            // ThrowValidationException always throws, so an out-of-range value never reaches the
            // loop below.
            if (logInterval < MIN_LOG_INTERVAL || logInterval > MAX_LOG_INTERVAL)
              ThrowValidationException(INVALID_FIELDS.LOG_INTERVAL, Resources.VALIDATION_GC_LOGPERIOD);
						foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
            {
              vbf.FlashTable.LogInterval = logInterval;
              vbf.FlashTable.Programmed = false;
            }
						NotifyPropertyChanged("LogInterval");
            UpdateProgrammedStatus(INVALID_FIELDS.LOG_INTERVAL);
					}
					else
					{
						ThrowValidationException(INVALID_FIELDS.LOG_INTERVAL, Resources.VALIDATION_GC_LOGPERIOD);
					}
        }
      }
    }

    /// <summary>
    /// Reads the master's UnitTime property rather than a flash-table field. The setter writes
    /// every unit's UnitTime but clears Programmed on the master only. The getter returns 0 when
    /// there is no master.
    /// </summary>
    public UInt32 UnitTime
    {
      get
      {
        if (Model == null || Model.CurrentVirtualBlackfinGroup == null || Model.CurrentVirtualBlackfinGroup.Master == null)
          return 0;

        return Model.CurrentVirtualBlackfinGroup.Master.UnitTime;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
        {
          foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
          {
            vbf.UnitTime = value;
          }
          Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed = false;
          NotifyPropertyChanged("UnitTime");
          UpdateProgrammedStatus(INVALID_FIELDS.UNIT_TIME);
        }
      }
    }

    /// <summary>
    /// Stored in GlobalData, not on the units, so it is shared across groups and not affected by
    /// programming.
    /// </summary>
    public UnitOfMeasurement Unit
    {
      get
      {
        return GlobalData.CurrentUnitsOfMeasurement;
      }
      set
      {
        GlobalData.CurrentUnitsOfMeasurement = value;
        if (UnitChanged != null)
          UnitChanged(value);
      }
    }

    /// <summary>
    /// False marks UNIT_TIME invalid and sets Programmed true on every unit. True clears Programmed
    /// on every unit but does not restore the UNIT_TIME flag; only the UnitTime setter or
    /// GetUnitSettings does that. Model is not null-checked.
    /// </summary>
    public Boolean DateTimeValid
    {
      get
      {
        return m_dateTimeValid;
      }
      // Needed to call the set() method as it updates the programmed status.
      set
      {
        m_dateTimeValid = value;
        if (!m_dateTimeValid)
        {
          m_validFields[(Int32)INVALID_FIELDS.UNIT_TIME] = false;
          foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
          {
            vbf.FlashTable.Programmed = true;
          }
        }
        else
        {
          foreach (VirtualBlackfin vbf in Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins)
          {
            vbf.FlashTable.Programmed = false;
          }
        }
        NotifyPropertyChanged("Programmed");
        NotifyPropertyChanged("DateTimeValid");
      }
    }

    /// <summary>
    /// True only if every unit's flash table is programmed, and true for a group with no units. It
    /// is false when there is no model or group.
    /// </summary>
    public Boolean Programmed
    {
      get
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null)
        {
          return !Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Any(vbf => { return !vbf.FlashTable.Programmed; });
        }

        return false;
      }
    }

    /// <summary>
    /// True only if every unit's flash table is permanent, and true for an empty group. It is false
    /// without a model or group.
    /// </summary>
    public Boolean Permanent
    {
      get
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null)
        {
          return !Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Any(vbf => { return !vbf.FlashTable.Permanent; });
        }

        return false;
      }
    }

    /// <summary>
    /// True only if every unit's flash table has its Invalid flag set, and true for an empty group.
    /// It is false without a model or group.
    /// </summary>
    public Boolean Invalid
    {
      get
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null)
        {
          return !Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Any(vbf => { return !vbf.FlashTable.Invalid; });
        }

        return false;
      }
    }
    #endregion
  }
}
