/*
 * Exposes one counter unit's flash-table settings (height, X, Y, comms ID and several text fields)
 * as string properties that validate input, store accepted values in
 * Model.CurrentVirtualBlackfin.FlashTable, and throw an exception carrying a Resources message
 * when a value is rejected. Device operations are handed to CounterConfigWorkerHelper, whose
 * completion and progress callbacks, wired in the constructor, re-raise results as this class's
 * events and start follow-up workers. Programming may go on to a node-list save and then a
 * video-ID save. Making the unit permanent runs the permanent write and then a video-ID write, and
 * defaulting runs in two parts. Across these paths the class shares a per-field validity array, a
 * one-shot m_resetProgrammed flag that decides whether a valid edit clears FlashTable.Programmed,
 * and a snapshot of height, X, Y and ID used for reverting. GetUnitSettings resets that state and
 * starts the flash read whose completion takes the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DorlaTia.BlackfinCore;
using PeopleCounterModel;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.Validators;
using Resources = Translations.Resources.Translations;

namespace PeopleCounterSetupTool.ViewModels
{
  /// <summary>
  /// Property accessors fall back to defaults when Model or CurrentVirtualBlackfin is null. The
  /// action methods, ThrowValidationException and the worker callbacks expect both to be set.
  /// </summary>
  public class CounterConfigViewModel : PeopleCounterViewModelBase
  {
    #region Delegates
    /// <summary>
    /// In every callback below, a completion's pass value is whether the worker's e.Result was
    /// non-null.
    /// </summary>
    internal delegate void GetFlashTableCompleteDelegate(bool pass);
    internal delegate void DefaultsPart1WorkerCompleteDelegate(bool pass);
    internal delegate void DefaultsPart2WorkerCompleteDelegate(bool pass);
    internal delegate void ProgramWorkerCompleteDelegate(bool pass, WorldValidator.VALIDATION_RESULT validationResult);
    internal delegate void PermanentWorkerCompleteDelegate(bool pass);
    internal delegate void SaveVideoIDsWorkerCompleteDelegate(bool pass);
    internal delegate void SaveNodeListWorkerCompleteDelegate(bool pass, bool warnings);
    internal delegate void ResetErrorsAndWarningsWorkerCompleteDelegate(bool pass);
    /// <summary>
    /// Progress delegates pass the worker's ProgressPercentage through unchanged.
    /// </summary>
    internal delegate void GetFlashTableProgressDelegate(int percent);
    internal delegate void DefaultsWorkerProgressDelegate(int percent);
    internal delegate void ProgramWorkerProgressDelegate(int percent);
    internal delegate void PermanentWorkerProgressDelegate(int percent);
    internal delegate void SaveVideoIDsWorkerProgressDelegate(int percent);
    internal delegate void SaveNodeListWorkerProgressDelegate(int percent);
    internal delegate void ResetErrorsAndWarningsWorkerProgressDelegate(int percent);
    #endregion

    #region Constructor
    /// <summary>
    /// Registers a completion and a progress handler for each of the nine worker types. Both
    /// defaults parts share DefaultsWorkerProgress, so subscribers see one progress stream across
    /// the two-stage default.
    /// </summary>
    internal CounterConfigViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler) : base(model, handler)
    {
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.GET_FLASH_TABLE, GetFlashTableComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.GET_FLASH_TABLE, GetFlashTableProgress);
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.PROGRAM_UNIT, ProgramWorkerComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.PROGRAM_UNIT, ProgramWorkerProgress);
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.PERMANENT_UNIT, PermanentWorkerComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.PERMANENT_UNIT, PermanentWorkerProgress);
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.SAVE_NODE_LIST, SaveNodeListWorkerComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.SAVE_NODE_LIST, SaveNodeListWorkerProgress);
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.RESET_ERRORS_AND_WARNINGS, ResetErrorsAndWarningsWorkerComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.RESET_ERRORS_AND_WARNINGS, ResetErrorsAndWarningsWorkerProgress);
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.DEFAULT_UNIT_PART1, DefaultsPart1WorkerComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.DEFAULT_UNIT_PART1, DefaultsWorkerProgress);
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.DEFAULT_UNIT_PART2, DefaultsPart2WorkerComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.DEFAULT_UNIT_PART2, DefaultsWorkerProgress);
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.SAVE_VIDEO_IDS, SaveVideoIDsComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.SAVE_VIDEO_IDS, SaveVideoIDsWorkerProgress);
      m_counterConfigWorkerHelper.AddCompleteHandler(CounterConfigWorkerHelper.WorkerType.PERM_VIDEO_IDS, PermVideoIDsComplete);
      m_counterConfigWorkerHelper.AddProgressHandler(CounterConfigWorkerHelper.WorkerType.PERM_VIDEO_IDS, PermVideoIDsWorkerProgress);
    }
    #endregion

    #region Events
    /// <summary>
    /// Each event is null-checked before it is raised, so having no subscriber is allowed.
    /// </summary>
    internal event GetFlashTableCompleteDelegate GetFlashTableCompleteEvent;
    internal event GetFlashTableProgressDelegate GetFlashTableProgressEvent;
    /// <summary>
    /// Carries pass and the grouping validation result. Any result other than PASS or WARNING also
    /// leaves FlashTable.Permanent set true.
    /// </summary>
    internal event ProgramWorkerCompleteDelegate ProgramWorkerCompleteEvent;
    internal event ProgramWorkerProgressDelegate ProgramWorkerProgressEvent;
    internal event PermanentWorkerCompleteDelegate PermanentWorkerCompleteEvent;
    /// <summary>
    /// Also carries the progress of the video-ID permanence worker that follows the permanent
    /// write.
    /// </summary>
    internal event PermanentWorkerProgressDelegate PermanentWorkerProgressEvent;
    /// <summary>
    /// Raised at the end of the whole save chain: from SaveNodeListWorkerComplete for a non-master,
    /// from SaveVideoIDsComplete for a master, or directly from ProgramWorkerComplete when no save
    /// was needed.
    /// </summary>
    internal event SaveNodeListWorkerCompleteDelegate SaveNodeListWorkerCompleteEvent;
    internal event SaveNodeListWorkerProgressDelegate SaveNodeListWorkerProgressEvent;
    internal event ResetErrorsAndWarningsWorkerCompleteDelegate ResetErrorsAndWarningsWorkerCompleteEvent;
    internal event ResetErrorsAndWarningsWorkerProgressDelegate ResetErrorsAndWarningsWorkerProgressEvent;
    internal event DefaultsPart1WorkerCompleteDelegate DefaultsPart1WorkerCompleteEvent;
    internal event DefaultsWorkerProgressDelegate DefaultsWorkerProgressEvent;
    internal event DefaultsPart2WorkerCompleteDelegate DefaultsPart2WorkerCompleteEvent;
    internal event SaveVideoIDsWorkerProgressDelegate SaveVideoIDsWorkerProgressEvent;
    #endregion

    #region Member Variables
    /// <summary>
    /// One-shot flag read by UpdateProgrammedStatus. When false, the next all-valid update only
    /// sets it back to true and leaves Programmed alone. When true, an all-valid update sets
    /// FlashTable.Programmed to false. Because it starts true, valid edits made before any read or
    /// program clear Programmed.
    /// </summary>
    private bool m_resetProgrammed = true;
    /// <summary>
    /// Set by the ID setter only when the stored comms ID actually changes, and cleared by
    /// GetUnitSettings. ProgramWorkerComplete uses it to decide whether the node list and video IDs
    /// are rewritten.
    /// </summary>
    private bool m_idChanged;
    /// <summary>
    /// Snapshot of height, X, Y and comms ID taken by SetLocalFlashSettings and written back by
    /// ResetVirtualBlackfin.
    /// </summary>
    private short m_unitHeight;
    private short m_x;
    private short m_y;
    private short m_commsID;

    /// <summary>
    /// One validity flag per INVALID_FIELDS value below MAX_ENTRY, indexed by the enum's int value:
    /// NOT_USED is 0 and LOCALE_DESCRIPTION is 10, so 11 entries. A setter's rejection sets its
    /// flag false, and that field's next accepted value sets it true again.
    /// </summary>
    private readonly bool[] m_validFields = new bool[11];

    /// <summary>
    /// m_heightWarning feeds PositionWarnings and the warning result in ProgramWorkerComplete.
    /// m_gapWarning is only stored and read back through GapWarning.
    /// </summary>
    private bool m_heightWarning;
    private bool m_gapWarning;
    /// <summary>
    /// Keys into m_validFields. NOT_USED is passed to UpdateProgrammedStatus when only the
    /// all-valid check should run, and the switch there also skips MAX_ENTRY, which would be past
    /// the array's end.
    /// </summary>
    private enum INVALID_FIELDS
    {
      NOT_USED,
      HEIGHT,
      X,
      Y,
      ID,
      USER_STRING,
      NAME,
      DEVICE_ID,
      SITE_NAME,
      SITE_ID,
      LOCALE_DESCRIPTION,
      MAX_ENTRY
    };

    /// <summary>
    /// Rebuilt on every PositionWarnings read, so anything added here directly is lost. Warnings
    /// belong in m_fixedWarnings or m_heightWarning.
    /// </summary>
    private readonly ObservableCollection<string> m_positionWarnings = new ObservableCollection<string>();

    /// <summary>
    /// WorldValidator warnings, each prefixed with "Warning: ". Refilled after each flash read and
    /// after a program whose errors pass, and emptied by ClearPositionWarnings.
    /// </summary>
    private readonly ObservableCollection<string> m_fixedWarnings = new ObservableCollection<string>();

    private CounterConfigWorkerHelper m_counterConfigWorkerHelper = new CounterConfigWorkerHelper();

    #endregion

    #region Properties

    /// <summary>
    /// Raises a PositionWarnings change rather than HeightWarning, so a bound list re-reads and
    /// gains or drops the height message.
    /// </summary>
    public bool HeightWarning
    {
      get
      {
        return m_heightWarning;
      }
      set
      {
        m_heightWarning = value;
        NotifyPropertyChanged("PositionWarnings");
      }
    }

    /// <summary>
    /// Raises the same PositionWarnings notification as HeightWarning.
    /// </summary>
    public bool GapWarning
    {
      get
      {
        return m_gapWarning;
      }
      set
      {
        m_gapWarning = value;
        NotifyPropertyChanged("PositionWarnings");
      }
    }

    /// <summary>
    /// Clears and refills the same collection instance on each read, with the height message first
    /// and then the fixed warnings in order. A bound list therefore sees Clear and Add
    /// notifications rather than a new collection.
    /// </summary>
    public ObservableCollection<string> PositionWarnings
    {
      get
      {
        m_positionWarnings.Clear();

        if(m_heightWarning)
        {
          m_positionWarnings.Add(Resources.CONFIG_DIALOG_HEIGHT_WARNING);
        }

        foreach (string warning in m_fixedWarnings)
        {
          m_positionWarnings.Add(warning);
        }

        return m_positionWarnings;
      }
    }

    /// <summary>
    /// Reading re-validates the stored height and sets HeightWarning as a side effect. A full
    /// property refresh therefore also refreshes the warning list.
    /// </summary>
    public String Height
    {
    
        get
        {
          if (Model != null && Model.CurrentVirtualBlackfin != null)
          {
            // If unit height is less than the minimum, we need to warn the user about the problem
            short error = 0;
            if (HeightValidator.ValidateHeight(Model.CurrentVirtualBlackfin, Model.CurrentVirtualBlackfin.FlashTable.Height.ToString(),
                                               out error) == HeightValidator.HEIGHT_VALIDATION_RESULT.WARNING)
            {
              HeightWarning = true;
            }
            else
            {
              HeightWarning = false;
            }

            return Model.CurrentVirtualBlackfin.FlashTable.Height.ToString();
          }
          return "0";
        }
        set
        {
          if (Model != null && Model.CurrentVirtualBlackfin != null)
          {
            short pixelHeight = 0;
            // ValidateHeight parses the text and returns the value to store through pixelHeight.
            // That value is used only when the result is OK or WARNING.
            var result = HeightValidator.ValidateHeight(Model.CurrentVirtualBlackfin, value, out pixelHeight);

            // If unit height is less than the minimum, we need to warn the user about the problem
            if (result == HeightValidator.HEIGHT_VALIDATION_RESULT.WARNING)
            {
              HeightWarning = true;
            }
            else
            {
              HeightWarning = false;
            }

            // If the value is valid, or the height is not valid but had a warning, we need to save it
            if (result == HeightValidator.HEIGHT_VALIDATION_RESULT.OK || result == HeightValidator.HEIGHT_VALIDATION_RESULT.WARNING)
            {
              // The notification and status update run even when the value is unchanged.
              // Re-entering the current height after a rejected entry therefore marks the field
              // valid again.
              if (Model.CurrentVirtualBlackfin.FlashTable.Height != pixelHeight)
              {
                Model.CurrentVirtualBlackfin.FlashTable.Height = pixelHeight;
              }
              NotifyPropertyChanged("Height");
              UpdateProgrammedStatus(INVALID_FIELDS.HEIGHT);
            }
            else
            {
              // The flash table keeps its previous height, and the field stays invalid until an
              // accepted value arrives.
              ThrowValidationException(INVALID_FIELDS.HEIGHT, Resources.VALIDATION_CC_HEIGHT);
            }


          }
        }
    }

    /// <summary>
    /// Same pattern as Height but with no warning flag. A WARNING result from XValidator is stored
    /// exactly like OK.
    /// </summary>
    public String X
    {
      get
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          return Model.CurrentVirtualBlackfin.FlashTable.X.ToString();
        }
        return "0";
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          short xValue = 0;
          XValidator.X_VALIDATION_RESULT result = XValidator.ValidateX(Model.CurrentVirtualBlackfin, value, out xValue);

          if (result == XValidator.X_VALIDATION_RESULT.OK || result == XValidator.X_VALIDATION_RESULT.WARNING)
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.X != xValue)
            {
              Model.CurrentVirtualBlackfin.FlashTable.X = xValue;
            }
            NotifyPropertyChanged("X");
            UpdateProgrammedStatus(INVALID_FIELDS.X);
          }
          else
          {
            ThrowValidationException(INVALID_FIELDS.X, Resources.VALIDATION_CC_X_POS);
          }
        }
      }
    }

    /// <summary>
    /// Same pattern as X, using YValidator.
    /// </summary>
    public String Y
    {
      get
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          return Model.CurrentVirtualBlackfin.FlashTable.Y.ToString();
        }
        return "0";
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          short yValue = 0;
          YValidator.Y_VALIDATION_RESULT result = YValidator.ValidateY(Model.CurrentVirtualBlackfin, value, out yValue);
          if (result == YValidator.Y_VALIDATION_RESULT.OK || result == YValidator.Y_VALIDATION_RESULT.WARNING)
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.Y != yValue)
            {
              Model.CurrentVirtualBlackfin.FlashTable.Y = yValue;
            }
            NotifyPropertyChanged("Y");
            UpdateProgrammedStatus(INVALID_FIELDS.Y);
          }
          else
          {
            ThrowValidationException(INVALID_FIELDS.Y, Resources.VALIDATION_CC_Y_POS);
          }
        }
      }
    }

    /// <summary>
    /// On rejection, the message depends on the input. A parsable number between MinCommsID and
    /// MaxCommsID gets the uniqueness message, and anything else gets the general one.
    /// </summary>
    public String ID
    {
      get
      {
        return Model != null && Model.CurrentVirtualBlackfin != null ?
          Model.CurrentVirtualBlackfin.FlashTable.ID.ToString() : "0";
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          short idValue = 0;
          if (IDValidator.ValidateCommsID(Model.ConnectedDevice, Model.CurrentVirtualBlackfin, value, out idValue))
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.ID != idValue)
            {
              Model.CurrentVirtualBlackfin.FlashTable.ID = idValue;
              // Only a real change sets m_idChanged, so re-entering the current ID does not start
              // a node-list save when programming.
              m_idChanged = true;
            }
            NotifyPropertyChanged("ID");
            UpdateProgrammedStatus(INVALID_FIELDS.ID);
          }
          else
          {
            short inputID;
            // The first ThrowValidationException throws, so the general message below is reached
            // only when the text is not a short or lies outside MinCommsID..MaxCommsID. For
            // example, "abc" or "70000" (too large for a short) both get VALIDATION_CC_COMMS_ID.
            if (short.TryParse(value, out inputID))
            {
              if (inputID >= IDValidator.MinCommsID && inputID <= IDValidator.MaxCommsID)
              {
                ThrowValidationException(INVALID_FIELDS.ID, Resources.VALIDATION_CC_COMMS_ID_UNIQUE);
              }
            }
            ThrowValidationException(INVALID_FIELDS.ID, Resources.VALIDATION_CC_COMMS_ID);
          }
        }
      }
    }

    /// <summary>
    /// Unlike the other text fields, an empty string is accepted here and only null is rejected.
    /// </summary>
    public String UserString
    {
      get
      {
        return Model != null && Model.CurrentVirtualBlackfin != null ?
          Model.CurrentVirtualBlackfin.FlashTable.UserString : string.Empty;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          if (value != null)
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.UserString != value)
            {
              Model.CurrentVirtualBlackfin.FlashTable.UserString = value;
            }
            NotifyPropertyChanged("UserString");
            UpdateProgrammedStatus(INVALID_FIELDS.USER_STRING);
          }
          else
          {
            ThrowValidationException(INVALID_FIELDS.USER_STRING, Resources.VALIDATION_CC_USER_STRING);
          }
        }
      }
    }

    /// <summary>
    /// Null and string.Empty are rejected. Whitespace-only text passes, since only those two values
    /// are compared. DeviceID, SiteName, SiteID and LocaleDescription follow the same rule.
    /// </summary>
    public String Name 
    {
      get
      {
        return Model != null && Model.CurrentVirtualBlackfin != null ?
          Model.CurrentVirtualBlackfin.FlashTable.Name : string.Empty;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          if (value != null && value != string.Empty)
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.Name != value)
            {
              Model.CurrentVirtualBlackfin.FlashTable.Name = value;
            }
            NotifyPropertyChanged("Name");
            UpdateProgrammedStatus(INVALID_FIELDS.NAME);
          }
          else
          {
            ThrowValidationException(INVALID_FIELDS.NAME, Resources.VALIDATION_CC_NAME);
          }
        }
      }
    }

    /// <summary>
    /// Returns 159 when BuildRevisionGreaterThan passes for the unit's build against
    /// CANIOSupportMinBuildVersion, and 60 otherwise, including when no model or unit is loaded.
    /// </summary>
    public Int32 DeviceIDMaxLength
    {
      get
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null && 
          BuildVersionValidator.BuildRevisionGreaterThan(Model.CurrentVirtualBlackfin.Build, BuildVersionValidator.CANIOSupportMinBuildVersion))
        {
          return 159;
        }
        else 
        {
          return 60;
        }
      }
    }

    /// <summary>
    /// The length limit from DeviceIDMaxLength is exposed separately and is not checked in this
    /// setter.
    /// </summary>
    public String DeviceID
    {
      get
      {
        return Model != null && Model.CurrentVirtualBlackfin != null ?
          Model.CurrentVirtualBlackfin.FlashTable.DeviceID : string.Empty;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          if (value != null && value != string.Empty)
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.DeviceID != value)
            {
              Model.CurrentVirtualBlackfin.FlashTable.DeviceID = value;
            }
            NotifyPropertyChanged("DeviceID");
            UpdateProgrammedStatus(INVALID_FIELDS.DEVICE_ID);
          }
          else
          {
            ThrowValidationException(INVALID_FIELDS.DEVICE_ID, Resources.VALIDATION_CC_DEVICE_ID);
          }
        }
      }
    }

    public String SiteName
    {
      get
      {
        return Model != null && Model.CurrentVirtualBlackfin != null ?
          Model.CurrentVirtualBlackfin.FlashTable.SiteName : string.Empty;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          if (value != null && value != string.Empty)
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.SiteName != value)
            {
              Model.CurrentVirtualBlackfin.FlashTable.SiteName = value;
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

    public String SiteID
    {
      get
      {
        return Model != null && Model.CurrentVirtualBlackfin != null ?
          Model.CurrentVirtualBlackfin.FlashTable.SiteID : string.Empty;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          if (value != null && value != string.Empty)
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.SiteID != value)
            {
              Model.CurrentVirtualBlackfin.FlashTable.SiteID = value;
              NotifyPropertyChanged("SiteID");
              UpdateProgrammedStatus(INVALID_FIELDS.SITE_ID);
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

    public String LocaleDescription
    {
      get
      {
        return Model != null && Model.CurrentVirtualBlackfin != null ?
          Model.CurrentVirtualBlackfin.FlashTable.LocaleDescription : string.Empty;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfin != null)
        {
          if (value != null && value != string.Empty)
          {
            if (Model.CurrentVirtualBlackfin.FlashTable.LocaleDescription != value)
            {
              Model.CurrentVirtualBlackfin.FlashTable.LocaleDescription = value;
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
    /// With no unit loaded, this returns the LensType whose underlying value is 0.
    /// </summary>
    public LensType Lens
    {
      get
      {
        return Model != null && Model.CurrentVirtualBlackfin != null ?
          Model.CurrentVirtualBlackfin.FlashTable.Lens : 0;
      }
    }

    /// <summary>
    /// Formatted by ConvertSerialNumber, which yields an empty string when the raw number cannot be
    /// converted.
    /// </summary>
    public String SerialNumber
    {
      get { return Model != null && Model.CurrentVirtualBlackfin != null ? ConvertSerialNumber(Model.CurrentVirtualBlackfin.SerialNumber) : string.Empty; }
    }

    public UInt16 DisableFlag
    {
      get { return Model != null && Model.CurrentVirtualBlackfin != null ? Model.CurrentVirtualBlackfin.DisableFlag : (UInt16)0; }
    }

    public String Board
    {
      get { return Model != null && Model.CurrentVirtualBlackfin != null ? Model.CurrentVirtualBlackfin.Board : string.Empty; }
    }

    /// <summary>
    /// With no unit loaded, each read creates a new empty dictionary.
    /// ResetErrorsAndWarningsWorkerComplete raises this property's change so bindings re-read it.
    /// </summary>
    public Dictionary<uint, LogEntry> DeviceLogEntries
    {
      get { return Model != null && Model.CurrentVirtualBlackfin != null ? Model.CurrentVirtualBlackfin.DeviceLog.Entries : new Dictionary<uint, LogEntry>(); }
    }

    public string Build
    {
      get { return Model != null && Model.CurrentVirtualBlackfin != null ? Model.CurrentVirtualBlackfin.Build : string.Empty; }
    }

    /// <summary>
    /// Read-only view of FlashTable.Programmed. UpdateProgrammedStatus and ThrowValidationException
    /// raise its change after they alter the flag.
    /// </summary>
    public Boolean Programmed
    {
      get { return Model != null && Model.CurrentVirtualBlackfin != null && Model.CurrentVirtualBlackfin.FlashTable.Programmed; }
    }

    public Boolean Permanent
    {
      get { return Model != null && Model.CurrentVirtualBlackfin != null && Model.CurrentVirtualBlackfin.FlashTable.Permanent; }
    }

    public Boolean Invalid
    {
      get { return Model != null && Model.CurrentVirtualBlackfin != null && Model.CurrentVirtualBlackfin.FlashTable.Invalid; }
    }

    #endregion

    #region Methods
    #region Public Methods
    /// <summary>
    /// Starts a fresh edit session. It clears the height warning, marks every field valid, and sets
    /// Programmed true with m_resetProgrammed false, so the read's own status check does not clear
    /// Programmed. It then queues a flash read. Throws when Model is null.
    /// </summary>
    internal void GetUnitSettings()
    {
      if(Model == null)
      {
        throw new Exception("CounterConfigViewModel GetUnitSettings Model null");
      }
      HeightWarning = false;
      Model.CurrentVirtualBlackfin.FlashTable.Programmed = true;
      m_resetProgrammed = false;
      m_idChanged = false;
      for (int i = 0; i < m_validFields.Length; i++)
      {
        m_validFields[i] = true;
      }

      // Read order: for a master with video units, the first video unit comes first. The current
      // unit is next, then the group master when the current unit is not itself the master. A
      // master with no video units reads only itself.
      var flashGroup = new VirtualBlackfinGroup();

      // If we are connected to a master but the flash we might display may be a video
      // we need to read from the master (and video) flash settings
      if(Model.CurrentVirtualBlackfin.WorldPosition.Master && Model.CurrentVirtualBlackfinGroup.VideoUnits.Count > 0)
      {
        VirtualBlackfin videoUnit = Model.CurrentVirtualBlackfinGroup.VideoUnits[0];
        flashGroup.AddVirtualBlackfin(videoUnit);
      }

      // Add the connected unit and either the master, the other video or only the connected
      flashGroup.AddVirtualBlackfin(Model.CurrentVirtualBlackfin);
      if (!(Model.CurrentVirtualBlackfin.WorldPosition.Master))
      {
        flashGroup.AddVirtualBlackfin(Model.CurrentVirtualBlackfinGroup.Master);
      }

      // Completion arrives in GetFlashTableComplete, and progress in GetFlashTableProgress.
      m_counterConfigWorkerHelper.StartGetFlashTableWorker(flashGroup);
    }

    /// <summary>
    /// Starts only part 1. DefaultsPart1WorkerComplete starts part 2 if part 1 succeeds.
    /// </summary>
    internal void DefaultUnit()
    {
      if (Model == null)
      {
        throw new Exception("CounterConfigViewModel DefaultUnit Model null");
      }
      m_counterConfigWorkerHelper.StartDefaultsWorkerPart1(Model.CurrentVirtualBlackfin);
    }

    /// <summary>
    /// ProgramWorkerComplete validates the grouping afterwards and may chain the node-list and
    /// video-ID saves.
    /// </summary>
    internal void ProgramUnit()
    {

      m_counterConfigWorkerHelper.StartProgramWorker(Model.CurrentVirtualBlackfin);
    }

    /// <summary>
    /// PermanentWorkerComplete follows on with PermVideoIDs, and PermanentWorkerCompleteEvent is
    /// raised only when that second worker finishes.
    /// </summary>
    internal void PermanentUnit()
    {
      m_counterConfigWorkerHelper.StartPermanentWorker(Model.CurrentVirtualBlackfin);
    }

    /// <summary>
    /// Passes the current group's VideoUnits collection. SaveNodeListWorkerComplete calls this when
    /// the current unit is the master.
    /// </summary>
    internal void SaveVideoIDs()
    {
      m_counterConfigWorkerHelper.StartSaveVideoIDs(Model.CurrentVirtualBlackfinGroup.VideoUnits);
    }

    internal void PermVideoIDs()
    {
      m_counterConfigWorkerHelper.StartPermVideoIDs(Model.CurrentVirtualBlackfinGroup.VideoUnits);
    }

    internal void ResetErrorsAndWarnings()
    {
      m_counterConfigWorkerHelper.StartResetErrorsAndWarningsWorker(Model.CurrentVirtualBlackfin);
    }

    /// <summary>
    /// Not routed through CounterConfigWorkerHelper, so no progress or completion event follows
    /// this call or TurnOffLEDS.
    /// </summary>
    internal void TurnOnLEDS()
    {
      Model.CurrentVirtualBlackfin.WriteFlashLEDs();
    }

    internal void TurnOffLEDS()
    {
      Model.CurrentVirtualBlackfin.WriteTurnOffLEDs();
    }

    /// <summary>
    /// Sets Programmed to true without raising a change notification or touching m_resetProgrammed.
    /// </summary>
    internal void ClearProgrammedFlag()
    {
      Model.CurrentVirtualBlackfin.FlashTable.Programmed = true;
    }
    /// <summary>
    /// Raises no change notification. The emptied list appears on the next PositionWarnings read.
    /// </summary>
    internal void ClearPositionWarnings()
    {
      m_fixedWarnings.Clear();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Marks the given field valid (NOT_USED and MAX_ENTRY only trigger the check), then acts only
    /// when every field is valid. Example: after GetUnitSettings, m_resetProgrammed is false, so
    /// the flash-read completion's call just sets it true and Programmed stays true. The next
    /// accepted edit finds it true and sets Programmed false.
    /// </summary>
    private void UpdateProgrammedStatus(INVALID_FIELDS validFields)
    {
      switch(validFields)
      {
        case INVALID_FIELDS.NOT_USED:
        case INVALID_FIELDS.MAX_ENTRY:
          break;
        default:
          m_validFields[(int)validFields] = true;
          break;
      }
      if (AllFieldsValid())
      {
        if (m_resetProgrammed)
        {
          Model.CurrentVirtualBlackfin.FlashTable.Programmed = false;
        }
        else
        {
          m_resetProgrammed = true;
        }
        // These notifications are skipped entirely while any field is invalid.
        NotifyPropertyChanged("Programmed");
        NotifyPropertyChanged("Permanent");
        NotifyPropertyChanged("Invalid");
      }

    }

    /// <summary>
    /// True when no flag is false. This includes index 0 (NOT_USED), which the reset loops set true
    /// and nothing sets false.
    /// </summary>
    private bool AllFieldsValid()
    {
      return !m_validFields.Any<bool>(b => !b);
    }

    #region Worker Complete Callbacks

    /// <summary>
    /// The snapshot and the warning rebuild happen even when the read failed. The completion event
    /// reports pass as e.Result != null. The final status check consumes the one-shot
    /// m_resetProgrammed set by GetUnitSettings.
    /// </summary>
    private void GetFlashTableComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      SetLocalFlashSettings();

      m_fixedWarnings.Clear();
      var warnings = WorldValidator.ValidateGroupingModelCounterConfigWarnings(Model);
      if (warnings.Count > 0)
      {
        foreach (string warning in warnings)
        {
          m_fixedWarnings.Add("Warning: " + warning);
        }
      }

      if(GetFlashTableCompleteEvent != null)
      {
        GetFlashTableCompleteEvent(e.Result != null);
      }
      if(e.Result != null)
      {
        // A null property name asks listeners to re-read every property, which also re-runs the
        // Height getter's warning check.
        NotifyPropertyChanged(null); // To refresh all properties
      }

      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
    }

    private void GetFlashTableProgress(object sender, ProgressChangedEventArgs e)
    {
      if(GetFlashTableProgressEvent != null)
      {
        GetFlashTableProgressEvent(e.ProgressPercentage);
      }
    }
    /// <summary>
    /// On success, the completion event fires once at the end, after the node list save has
    /// started. On a worker failure it fires once, with pass false.
    /// </summary>
    private void ProgramWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Result != null)
      {
        SetLocalFlashSettings();
        WorldValidator.VALIDATION_RESULT validationResult = WorldValidator.VALIDATION_RESULT.PASS;

        // Errors are checked first. Warnings are gathered only when there are none, and a height
        // warning alone turns PASS into WARNING.
        validationResult = WorldValidator.ValidateGroupingModelCounterConfigErrors(Model);
        if (validationResult == WorldValidator.VALIDATION_RESULT.PASS)
        {
          m_fixedWarnings.Clear();
          var warnings = WorldValidator.ValidateGroupingModelCounterConfigWarnings(Model);
          if (warnings.Count > 0 || m_heightWarning)
          {
            validationResult = WorldValidator.VALIDATION_RESULT.WARNING;
            foreach (string warning in warnings)
            {
              m_fixedWarnings.Add("Warning: " + warning);
            }
          }
          NotifyPropertyChanged("PositionWarnings");
        }

        // if not failed or more than warnings, don't permanently program
        if(validationResult == WorldValidator.VALIDATION_RESULT.PASS || WorldValidator.VALIDATION_RESULT.WARNING == validationResult)
        {
          // Need to program the permanent flag after NodeList
          // There is a potential that the user's setting of C60, VC# or Comm ID has failed. If the C60, VC# or Comm ID is good, setting the chosen ID should work.
          Model.CurrentVirtualBlackfinGroup.RefreshVirtualBlackfinGroup();
          // With a changed ID, the group's master node list and, when the current unit is the
          // master, the video IDs are updated before the save worker starts.
          // SaveNodeListWorkerComplete continues from there.
          if (m_idChanged)
          {
            
            Model.CurrentVirtualBlackfinGroup.SetMastersNodeList();
            if (Model.CurrentVirtualBlackfin.WorldPosition.Master)
            {
              Model.CurrentVirtualBlackfinGroup.SetVideoIDs();
            }
            m_counterConfigWorkerHelper.StartSaveNodeListWorker(Model.CurrentVirtualBlackfinGroup.Master);
          }
          else
          {
            // No save is needed, so the node-list completion is raised at once with pass true and
            // warnings false. The unit is then marked not permanent, as the save path would do on
            // its completion.
            if (SaveNodeListWorkerCompleteEvent != null)
            {
                SaveNodeListWorkerCompleteEvent(true, false);
            }
            Model.CurrentVirtualBlackfin.FlashTable.Permanent = false;
            m_resetProgrammed = false;
            UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
          }
        }
        else
        {
          // Validation failed beyond warnings. Permanent is set true, which also leaves
          // m_resetProgrammed untouched by the check below.
          Model.CurrentVirtualBlackfin.FlashTable.Permanent = true;
        }

        if (ProgramWorkerCompleteEvent != null)
        {
          ProgramWorkerCompleteEvent(true, validationResult);
        }
      }
      else
      {
        if (ProgramWorkerCompleteEvent != null)
        {
          // A worker failure reports pass false with VALIDATION_RESULT.PASS as the result
          // argument. No snapshot or validation takes place.
          ProgramWorkerCompleteEvent(false, WorldValidator.VALIDATION_RESULT.PASS);
        }
      }
      // For a non-permanent unit, the flag is reset so the following status check consumes it
      // instead of clearing Programmed. The first accepted edit afterwards then clears Programmed.
      if (!Model.CurrentVirtualBlackfin.FlashTable.Permanent)
      {
        m_resetProgrammed = false;
      }
      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
    }

    private void ProgramWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if (ProgramWorkerProgressEvent != null)
      {
        ProgramWorkerProgressEvent(e.ProgressPercentage);
      }
    }

    /// <summary>
    /// Final step of a master's save chain. It reports through SaveNodeListWorkerCompleteEvent, so
    /// subscribers see one completion for node list plus video IDs. Pass reflects only this
    /// worker's result. The warnings argument is true when any fixed warning or the height warning
    /// is present.
    /// </summary>
    private void SaveVideoIDsComplete(object sender, RunWorkerCompletedEventArgs e)
    {
        if (SaveNodeListWorkerCompleteEvent != null)
        {
          if (m_fixedWarnings.Count == 0 && !m_heightWarning)
          {
            SaveNodeListWorkerCompleteEvent(e.Result != null, false);
          }
          else
          {
            SaveNodeListWorkerCompleteEvent(e.Result != null, true);
          }
        }
        // Same closing steps as the non-master branch of SaveNodeListWorkerComplete.
        Model.CurrentVirtualBlackfin.FlashTable.Permanent = false;
        m_resetProgrammed = false;
        UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
    }

    private void SaveVideoIDsWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if (SaveVideoIDsWorkerProgressEvent != null)
      {
        SaveVideoIDsWorkerProgressEvent(e.ProgressPercentage);
      }
    }

    /// <summary>
    /// Ends the chain started by PermanentUnit. The pass value comes from this video-ID worker,
    /// since PermanentWorkerComplete does not check its own result.
    /// </summary>
    private void PermVideoIDsComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if(PermanentWorkerCompleteEvent != null)
      {
        PermanentWorkerCompleteEvent(e.Result != null);
      }
      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
    }

    /// <summary>
    /// Reports on PermanentWorkerProgressEvent, sharing that stream with the permanent worker.
    /// </summary>
    private void PermVideoIDsWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if (PermanentWorkerProgressEvent != null)
      {
        PermanentWorkerProgressEvent(e.ProgressPercentage);
      }
    }


    /// <summary>
    /// Ignores e.Result and always continues to PermVideoIDs. Setting m_resetProgrammed false lets
    /// the status check in PermVideoIDsComplete re-arm the flag without clearing Programmed.
    /// </summary>
    private void PermanentWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      SetLocalFlashSettings();
      m_resetProgrammed = false;
      PermVideoIDs();
    }

    private void PermanentWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if(PermanentWorkerProgressEvent != null)
      {
        PermanentWorkerProgressEvent(e.ProgressPercentage);
      }
    }

    /// <summary>
    /// For a master, the chain continues with SaveVideoIDs and nothing is reported here. The
    /// Permanent, m_resetProgrammed and status steps sit inside the else branch, so for a master
    /// they run in SaveVideoIDsComplete instead.
    /// </summary>
    private void SaveNodeListWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if (Model.CurrentVirtualBlackfin.WorldPosition.Master)
      {
        SaveVideoIDs();
      }
      else
      {
        if (SaveNodeListWorkerCompleteEvent != null)
        {
          // The warnings argument is true when any fixed warning or the height warning is present,
          // whatever the save's pass value.
          if (m_fixedWarnings.Count == 0 && !m_heightWarning)
          {
            SaveNodeListWorkerCompleteEvent(e.Result != null, false);
          }
          else
          {
            SaveNodeListWorkerCompleteEvent(e.Result != null, true);
          }
        }
      Model.CurrentVirtualBlackfin.FlashTable.Permanent = false;
      m_resetProgrammed = false;
      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
      }
    }

    private void SaveNodeListWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if(SaveNodeListWorkerProgressEvent != null)
      {
        SaveNodeListWorkerProgressEvent(e.ProgressPercentage);
      }
    }

    private void ResetErrorsAndWarningsWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      // Silence warning
      var pass = e.Result;
      // The log change is raised before the completion event, whether the reset passed or failed.
      NotifyPropertyChanged("DeviceLogEntries");
      if (ResetErrorsAndWarningsWorkerCompleteEvent != null)
      {
        ResetErrorsAndWarningsWorkerCompleteEvent(e.Result != null);
      }
    }

    private void ResetErrorsAndWarningsWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if (ResetErrorsAndWarningsWorkerProgressEvent != null)
      {
        ResetErrorsAndWarningsWorkerProgressEvent(e.ProgressPercentage);
      }
    }

    /// <summary>
    /// On success, e.Result holds the defaulted VirtualBlackfin. For a master, the group is
    /// refreshed and the model handles the default ID before part 2 starts on the same unit. On
    /// failure, part 2 never starts and the user is told to complete the wizard.
    /// </summary>
    private void DefaultsPart1WorkerComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Result != null)
      {
        var blackfin = e.Result as VirtualBlackfin;
        if (blackfin.WorldPosition.Master)
        {
          Model.CurrentVirtualBlackfinGroup.RefreshVirtualBlackfinGroup();
          Model.HandleDefaultIDStatus(blackfin);
        }
        if (DefaultsPart1WorkerCompleteEvent != null)
        {
          DefaultsPart1WorkerCompleteEvent(true);
        }
        m_counterConfigWorkerHelper.StartDefaultsWorkerPart2(blackfin);
      }
      else
      {
        ShowMessageBox("Defaulting the unit failed, in order to restore the network you must complete the wizard");
        if (DefaultsPart1WorkerCompleteEvent != null)
        {
          DefaultsPart1WorkerCompleteEvent(false);
        }
      }
      // Runs on both outcomes. It changes Programmed only if every field is valid and
      // m_resetProgrammed is true.
      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
      
    }

    /// <summary>
    /// Whatever the result, every field is marked valid, Permanent and Programmed are set true, and
    /// all bindings refresh. Only the message box and the event's pass value depend on e.Result.
    /// </summary>
    private void DefaultsPart2WorkerComplete(object sender, RunWorkerCompletedEventArgs e)
    {
      if (e.Result == null)
      {
        ShowMessageBox ("Defaulting the unit failed, in order to restore the network you must complete the wizard");
      }
      if (DefaultsPart2WorkerCompleteEvent != null)
      { 
        DefaultsPart2WorkerCompleteEvent(e.Result != null);
      }

      // Reset valid fields
      for(int i = 0; i < m_validFields.Count<bool>(); i++)
      {
        m_validFields[i] = true;
      }
      Model.CurrentVirtualBlackfin.FlashTable.Permanent = true;
      Model.CurrentVirtualBlackfin.FlashTable.Programmed = true;

      NotifyPropertyChanged(null);
    }

    private void DefaultsWorkerProgress(object sender, ProgressChangedEventArgs e)
    {
      if (DefaultsWorkerProgressEvent != null)
      {
        DefaultsWorkerProgressEvent(e.ProgressPercentage);
      }
    }

    #endregion

    /// <summary>
    /// Forces Programmed true and marks the field invalid before throwing. No edit can then clear
    /// Programmed until that field accepts a value, or until GetUnitSettings or defaults part 2
    /// resets the flags. The status call finds a false flag and changes nothing, so the Programmed
    /// change is raised directly.
    /// </summary>
    private void ThrowValidationException(INVALID_FIELDS invalidField, string errorMessage)
    {
      Model.CurrentVirtualBlackfin.FlashTable.Programmed = true;
      m_validFields[(int)invalidField] = false;
      UpdateProgrammedStatus(INVALID_FIELDS.NOT_USED);
      NotifyPropertyChanged("Programmed");
      // The thrown message is the Resources string passed in, and the setter's value is not
      // stored.
      throw new Exception(errorMessage);

    }

    /// <summary>
    /// Returns one letter for the month, then two year digits and four unit digits, or an empty
    /// string if any conversion throws.
    /// </summary>
    private String ConvertSerialNumber(Int64 serialNumber)
    {

      UInt32 temp, month, year, unit;
      Byte tempmonth;
      String strmonth;
      String stryear;
      String strunit;
      String result;
      try
      {
        // Convert.ToUInt32 throws OverflowException for negative values or values above
        // UInt32.MaxValue, and the catch below turns that into an empty result.
        temp = Convert.ToUInt32(serialNumber);

        // Drops the top bit before the decimal split.
        temp = temp & Convert.ToUInt32(0x7FFFFFFF);

        // Example: 3210042 gives month 3, remainder 210042, year 21, unit 42, producing "C" + "21"
        // + "0042" = "C210042". The remainder after the month is below 1000000, so year is at most
        // 99 and unit at most 9999, and a successful result is always one letter plus six digits.
        month = temp/1000000;
        temp = temp - (month*1000000);

        year = (Convert.ToUInt32(temp)/Convert.ToUInt32(10000));
        temp = temp - (year*10000);

        unit = temp;

        // Maps month 1 to 'A' and 12 to 'L'. Month 0 gives '@'. Any month above 191 pushes the sum
        // past 255, so Convert.ToByte throws and the result is empty.
        tempmonth = Convert.ToByte(month + Convert.ToByte('A') - Convert.ToByte(1));
        // Opps.  To be consistant with PC.Exe we'll make A=1...L=12.

        strmonth = Convert.ToChar(tempmonth).ToString();

        stryear = year.ToString();
        // Pads a one-digit year, so year 5 becomes "05". The unit is padded the same way to four
        // digits, so 7 becomes "0007".
        if (stryear.Length < 2)
        {
          stryear = AddExtraZeros(stryear, 2);
        }

        strunit = unit.ToString();
        if (strunit.Length < 4)
        {
          strunit = AddExtraZeros(strunit, 4);
        }
        
        result = (strmonth + stryear + strunit).ToString();
      }
      catch
      {
        result = "";
      }
      return result;
    }

    /// <summary>
    /// Left-pads with '0' up to length and returns longer input unchanged.
    /// </summary>
    static private string AddExtraZeros(string input, int length)
    {
      return input.PadLeft(length, Convert.ToChar("0"));
    }

    #endregion
    #endregion

    #region Model interaction methods
    /// <summary>
    /// Restores only height, comms ID, X and Y from the last snapshot. Text fields and
    /// m_validFields are left as they are, and no change notifications are raised.
    /// </summary>
    public void ResetVirtualBlackfin()
    {
      if (Model != null && Model.CurrentVirtualBlackfin != null)
      {
        if (Model.CurrentVirtualBlackfin.FlashTable.Height != m_unitHeight)
        {
          Model.CurrentVirtualBlackfin.FlashTable.Height = m_unitHeight;
        }
        if (Model.CurrentVirtualBlackfin.FlashTable.ID != m_commsID)
        {
          Model.CurrentVirtualBlackfin.FlashTable.ID = m_commsID;
        }
        if (Model.CurrentVirtualBlackfin.FlashTable.X != m_x)
        {
          Model.CurrentVirtualBlackfin.FlashTable.X = m_x;
        }
        if (Model.CurrentVirtualBlackfin.FlashTable.Y != m_y)
        {
          Model.CurrentVirtualBlackfin.FlashTable.Y = m_y;
        }
      }
    }

    /// <summary>
    /// Runs after every flash-read completion, after a successful program, and after every
    /// permanent-worker completion, so ResetVirtualBlackfin reverts to the most recent of these.
    /// </summary>
    private void SetLocalFlashSettings()
    {
      if (Model != null && Model.CurrentVirtualBlackfin != null)
      {
        m_unitHeight = Model.CurrentVirtualBlackfin.FlashTable.Height;
        m_x = Model.CurrentVirtualBlackfin.FlashTable.X;
        m_y = Model.CurrentVirtualBlackfin.FlashTable.Y;
        m_commsID = Model.CurrentVirtualBlackfin.FlashTable.ID;
      }
    }
    #endregion
  }
}
