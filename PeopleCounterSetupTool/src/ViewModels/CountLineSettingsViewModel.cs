/*
 * Edits the settings of one count line (its name, and immediate versus deferred counting with
 * their sub-modes) and writes them to the flash table of the current group's master. Assigning
 * CountLine loads the line's CountMode into separate boolean flags, and WriteFlashSettings later
 * folds those flags back into one CountMode. It then generates flash entries for the whole group
 * and hands them to a background helper. The helper's progress and completion events are re-raised
 * through this class's own events and refresh the Programmed and Permanent bindings. Edits mark
 * the table unprogrammed through Programmed, but only after UpdateButtonStates has set DialogOpen.
 */
namespace PeopleCounterSetupTool.ViewModels
{
  #region usings
  //System includes
  using System.Text;

  //Pritara includes
  using PeopleCounterModel;
  
  //WPF includes
  using System.Windows;

  //Project includes
  using PeopleCounterSetupTool.Helpers;
  using PeopleCounterSetupTool.Models;
  #endregion

  public class CountLineSettingsViewModel : PeopleCounterViewModelBase
  {
    /// <summary>
    /// Each of the four public events re-raises the matching event of the private helper, so views
    /// subscribe here instead of to the helper itself.
    /// </summary>
    public delegate void WriteFlashTableCompleteDelegate(bool pass);
    public event WriteFlashTableCompleteDelegate WriteFlashTableCompleteEvent;
    public delegate void WriteFlashTableProgressDelegate(int percent);
    public event WriteFlashTableProgressDelegate WriteFlashTableProgressEvent;
    public delegate void MakePermanentCompleteDelegate(bool pass);
    public event MakePermanentCompleteDelegate MakePermanentCompleteEvent;
    public delegate void MakePermanentProgressDelegate(int percent);
    public event MakePermanentProgressDelegate MakePermanentProgressEvent;

    /// <summary>
    /// Runs the flash-table write and the make-permanent jobs; its events are subscribed once, in
    /// the constructor.
    /// </summary>
    private BackgroundWorkerHelper m_helper = new BackgroundWorkerHelper();
    private IndividualCountLineViewModel _countLine;
    private string _name;
    private bool _immediate;
    private bool _antiDither;
    private bool _deferred;
    private bool _subModesDisabled;
    private bool _countUTurns;
    private bool _countUTurnsOnly;

    /// <summary>
    /// Gates the Programmed setter: until UpdateButtonStates sets this to true, assignments to
    /// Programmed are ignored, and nothing here sets it back to false.
    /// </summary>
    internal bool DialogOpen;

    /// <summary>
    /// Initializes a new instance of the <see cref="CountLineSettingsViewModel"/> class.
    /// </summary>
    internal CountLineSettingsViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler) : 
      base(model, handler)
    {
      SubModesDisabled = true;
      m_helper.WriteFlashTableCompleteEvent += new BackgroundWorkerHelper.WriteFlashTableCompleteDelegate(m_helper_WriteFlashTableCompleteEvent);
      m_helper.WriteFlashTableProgressEvent += new BackgroundWorkerHelper.WriteFlashTableProgressDelegate(m_helper_WriteFlashTableProgressEvent);
      m_helper.MakePermanentCompleteEvent += new BackgroundWorkerHelper.MakePermanentCompleteDelegate(m_helper_MakePermanentCompleteEvent);
      m_helper.MakePermanentProgressEvent += new BackgroundWorkerHelper.MakePermanentProgressDelegate(m_helper_MakePermanentProgressEvent);
    }

    void m_helper_MakePermanentProgressEvent(int percent)
    {
      if (MakePermanentProgressEvent != null)
      {
        MakePermanentProgressEvent(percent);
      }
    }

    /// <summary>
    /// Sets the master flash table's Programmed flag directly rather than through the property, so
    /// the DialogOpen gate does not apply here.
    /// </summary>
    void m_helper_MakePermanentCompleteEvent(bool pass)
    {
      if (MakePermanentCompleteEvent != null)
      {
        MakePermanentCompleteEvent(pass);
      }
      Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed = true;
      NotifyPropertyChanged("Permanent");
    }

    void m_helper_WriteFlashTableProgressEvent(int percent)
    {
      if (WriteFlashTableProgressEvent != null)
      {
        WriteFlashTableProgressEvent(percent);
      }
    }

    void m_helper_WriteFlashTableCompleteEvent(bool pass)
    {
      if (WriteFlashTableCompleteEvent != null)
      {
        WriteFlashTableCompleteEvent(pass);
      }
      // Both flags are re-read from the flash table once the write ends, and
      // Model.UpdateViewModels lets the other view models refresh too.
      NotifyPropertyChanged("Programmed");
      NotifyPropertyChanged("Permanent");

      Model.UpdateViewModels();
    }

    internal IndividualCountLineViewModel CountLine 
    {
      get
      {
        return _countLine;
      }
      set
      {
        // Both U-turn flags are cleared before the switch so that a sub-mode loaded from a
        // previously assigned line does not carry over; for example, DEFERRED_COUNT_U_TURNS ends
        // with Deferred and CountUTurns true and Immediate false.
        _countLine = value;
        CountUTurns = false;
        CountUTurnsOnly = false;

        switch (_countLine.CountMode)
        {
          case CountMode.DEFERRED:
          case CountMode.DEFERRED_COUNT_U_TURNS:
          case CountMode.DEFERRED_ONLY_COUNT_U_TURNS:
            Deferred = true;
            // This goes through the Immediate setter, so its sequential-counter check runs against
            // this line and can force Immediate back to true.
            Immediate = false;
            // Only one deferred sub-mode is set here; flags left over from a previously assigned
            // line are cleared above.
            if (_countLine.CountMode == CountMode.DEFERRED_COUNT_U_TURNS)
            {
              CountUTurns = true;
            }
            else if (_countLine.CountMode == CountMode.DEFERRED_ONLY_COUNT_U_TURNS)
            {
              CountUTurnsOnly = true;
            }
            else
            {
              SubModesDisabled = true;
            }
            break;
          case CountMode.IMMEDIATE:
          case CountMode.IMMEDIATE_ANTI_DITHER:
            Deferred = false;
            Immediate = true;
            if (_countLine.CountMode == CountMode.IMMEDIATE_ANTI_DITHER)
            {
              AntiDither = true;
            }
            else
            {
              AntiDither = false;
            }
            break;
        }

        // The name is loaded without going through the Name setter; the validation result and its
        // output are discarded, so NameValid stays true whatever it returns.
        NameValid = true;
        _name = _countLine.Name;
        string temp = string.Empty;
        ValidateCounterName("Name", "Value must not be empty and must be less than 23 characters",
            _name, out temp, true);

        Programmed = true;
        // A null property name tells WPF bindings to re-read every property of this view model.
        NotifyPropertyChanged(null);
      }
    }

    public string Name
    {
      set
      {
        string temp = string.Empty;
        // The raw value is stored first so the getter returns what was typed even when it fails
        // validation; for example, a 24-character name fails the length rule, leaving NameValid
        // false and Programmed true.
        _name = value;
        if (ValidateCounterName("Name", "Value must not be empty and must be less than 23 characters",
            _name, out temp, false))
        {
          NameValid = true;
          Programmed = false;
          _name = temp;
        }
        else
        {
          Programmed = true;
          NameValid = false;
        }
        NotifyPropertyChanged("Name");
      }
      get
      {
        return _name;
      }
    }

    public bool NameValid
    {
      get;
      set;
    }

    public bool Immediate
    {
      get
      {
        return _immediate;
      }
      set
      {
        // Leaving immediate mode is refused while any SEQUENTIAL counter's script uses operand L
        // with this line's Index, so CountLine must already be assigned; setting true skips this
        // check.
        if (value == false)
        {
          // The current Programmed state is captured so the message-box callback can restore it
          // after the refusal.
          var programmed = Programmed;
          int count = 0;
          StringBuilder builder = new StringBuilder();
          foreach (IndividualCounterModel counter in Model.CurrentVirtualBlackfinGroup.Counters.Counters)
          {
            if (counter.CounterType == AvailableCounterTypes.SEQUENTIAL)
            {
              bool found = counter.CounterScript.ContainsOperand(
                new CounterScriptOperand { OperandType = CounterScriptOperand.OP.L, OperandIndex = CountLine.Index });
              if (found == true)
              {
                builder.Append(counter.CounterName);
                builder.Append(", ");
                count++;
              }
            }
          }
          if (count > 0)
          {
            // Drops the trailing ", " left by the loop; for counters A and B the text "A, B, "
            // becomes "A, B".
            builder.Remove(builder.Length - 2, 2);
            _immediate = true;
            _deferred = false;
            NotifyPropertyChanged("Immediate");
            NotifyPropertyChanged("Deferred");

            var tempMessage = Translations.Resources.Translations.COUNT_MODE_DEFERRED_ERROR + "\n" + builder.ToString();
            ShowMessageBox(tempMessage, MessageBoxButton.OK, true, (object o, MessageBoxResult r) =>
            {
              Programmed = programmed;
            });
            
            return;
          }
        }
        _immediate = value;
        // A change marks the flash table as needing a write only while the name is valid.
        if (NameValid)
        {
          Programmed = false;
        }
        NotifyPropertyChanged("Immediate");
      }
    }

    public bool AntiDither
    {
      get
      {
        return _antiDither;
      }
      set
      {
        // Only stores and notifies; unlike Name and Immediate, this setter and the other plain
        // flag setters below leave Programmed untouched.
        _antiDither = value;
        NotifyPropertyChanged("AntiDither");
      }
    }

    public bool Deferred
    {
      get
      {
        return _deferred;
      }
      set
      {
        _deferred = value;
        NotifyPropertyChanged("Deferred");
      }
    }

    public bool SubModesDisabled
    {
      get
      {
        return _subModesDisabled;
      }
      set
      {
        _subModesDisabled = value;
        NotifyPropertyChanged("SubModesDisabled");
      }
    }

    public bool CountUTurns
    {
      get
      {
        return _countUTurns;
      }
      set
      {
        _countUTurns = value;
        NotifyPropertyChanged("CountUTurns");
      }
    }

    public bool CountUTurnsOnly
    {
      get
      {
        return _countUTurnsOnly;
      }
      set
      {
        _countUTurnsOnly = value;
        NotifyPropertyChanged("CountUTurnsOnly");
      }
    }

    /// <summary>
    /// Plain auto-properties like these two raise no PropertyChanged when assigned.
    /// </summary>
    public Visibility ErrorMessageVisibility
    {
      get;
      set;
    }

    public string ErrorMessage
    {
      get;
      set;
    }

    /// <summary>
    /// Gets a value indicating whether Programmed.
    /// </summary>
    public bool Programmed
    {
      get
      {
        // Reads the master's flash-table flag, giving false when the model, group or master is
        // missing.
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
        {
          return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed;
        }
        return false;
      }
      set
      {
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
        {
          // Without DialogOpen the assignment is dropped silently and raises no notification.
          if (DialogOpen)
          {
            Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Programmed = value;
            NotifyPropertyChanged("Programmed");
          }
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether Permanent.
    /// </summary>
    public bool Permanent
    {
      get
      {
        // Read-only here; the value comes from the master's flash table.
        if (Model != null && Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.Master != null)
        {
          return Model.CurrentVirtualBlackfinGroup.Master.FlashTable.Permanent;
        }
        return false;
      }
    }

    /// <summary>
    /// Invokes command to write Flash values to connected VBF (via threaded methods) 
    /// to write to currently selected VBF.
    /// </summary>
    internal void WriteFlashSettings()
    {
      if (_countLine != null)
      {
        // Immediate is checked before Deferred, and CountUTurns before CountUTurnsOnly, so
        // Deferred with both U-turn flags set gives DEFERRED_COUNT_U_TURNS; with neither main mode
        // set, nothing is written.
        CountMode mode = CountMode.IMMEDIATE;
        if (Immediate == true)
        {
          mode = CountMode.IMMEDIATE;
          if (AntiDither == true)
          {
            mode = CountMode.IMMEDIATE_ANTI_DITHER;
          }
        }
        else if (Deferred == true)
        {
          mode = CountMode.DEFERRED;
          if (CountUTurns == true)
          {
            mode = CountMode.DEFERRED_COUNT_U_TURNS;
          }
          else if (CountUTurnsOnly == true)
          {
            mode = CountMode.DEFERRED_ONLY_COUNT_U_TURNS;
          }
        }
        else
        {
          return;
        }

        // The edited mode and name go onto the line object before flash entries are generated from
        // the group.
        _countLine.CountMode = mode;

        _countLine.Name = _name;

        // Count-line entries are added before counter entries, both built for the master's Build;
        // the worker runs in the background and reports back through
        // m_helper_WriteFlashTableCompleteEvent.
        var update = new FlashEntriesUpdate();
        update.VBF = Model.CurrentVirtualBlackfinGroup.Master;
        update.Entries = new System.Collections.Generic.List<DorlaTia.BlackfinCore.BlackfinFlashEntry>();
        update.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.CountLines.CreateFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.Build));
        update.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.Build));
        m_helper.StartWriteFlashTableWorker(update);
      }
    }

    /// <summary>
    /// Invokes command to make permanent the master of the current VBF group (via threaded methods).
    /// </summary>
    internal void MakePermanent()
    {
      if (Model == null)
      {
        // Only Model is checked; a null group or master is not caught here.
        throw new System.Exception("RelayViewModel MakePermanent Model null");
      }
      m_helper.StartMakePermanentWorker(Model.CurrentVirtualBlackfinGroup.Master);
    }

    internal void UpdateButtonStates()
    {
      // Opens the DialogOpen gate so that later edits can mark the flash table unprogrammed, then
      // refreshes the button bindings.
      DialogOpen = true;
      NotifyPropertyChanged("Programmed");
      NotifyPropertyChanged("Permanent");
    }

    protected bool ValidateCounterName(string propertyName, string message, string valIn, out string valOut, bool getting)
    {
      // valOut stays empty unless every rule passes: the name is not empty or whitespace, is at
      // most 23 characters, and the group reports it VALID, with getting passed through to that
      // check.
      valOut = string.Empty;
      var valid = ValidateProperty(propertyName, message, delegate
      {
        if (string.IsNullOrEmpty(valIn) == true)
          return false;
        if (string.IsNullOrWhiteSpace(valIn) == true)
          return false;
        if (valIn.Length > 23)
          return false;
        if (Model.CurrentVirtualBlackfinGroup.IsCounterNameValid(valIn, getting) != VirtualBlackfinGroup.VALID_COUNTER_NAME.VALID)
          return false;

        return true;
      });
      if (valid)
      {
        valOut = valIn;
      }
      return valid;
    }
  }
}
