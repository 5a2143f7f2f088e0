/*
 * Backs one entry in a list of count lines, tied to the CountsViewModel that holds the counts.
 * Label shows the zero-based Index as a one-based number. Count reads the parent's count at that
 * Index, and UpdateCount prompts bindings to re-read it.
 */
namespace PeopleCounterSetupTool.ViewModels
{
  #region usings
  //System includes
  using System;

  //Pritara includes
  using PeopleCounterModel;

  //WPF includes
  using System.Windows.Input;
  using System.Windows.Media;
  #endregion

  public class CountLineViewModel : PeopleCounterViewModelBase
  {
    internal CountsViewModel ParentModel;
    
    /// <summary>
    /// Initializes a new instance of the CountLineViewModel class
    /// </summary>
    /// <param name="model"></param>
    /// <param name="handler"></param>
    /// <param name="cvm"></param>
    internal CountLineViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler, CountsViewModel cvm)
      : base(model, handler)
    {
      //Set parent refs
      ParentModel = cvm;
    }

    /// <summary>
    /// Takes the command parameter but defers entirely to the parent's CanRemoveCounter.
    /// </summary>
    internal bool CanRemove(object obj)
    {
      return ParentModel.CanRemoveCounter();
    }

    #region Properties
    //Commands
    public ICommand RemoveCommand
    {
      get;
      set;
    }

    /// <summary>
    /// Retrieve counter colour
    /// </summary>
    public Brush Colour
    {
      get
      {
        return _colour;
      }
      set
      {
        _colour = value;
      }
    }

    public int Number
    {
      get
      {
        return _number;
      }
      set
      {
        _number = value;
      }
    }

    public int Index
    {
      get
      {
        return _index;
      }
      set
      {
        _index = value;
      }
    }

    public string Label
    {
      get
      {
        // For example, Index 0 displays as "1".
        return (Index + 1).ToString();
      }
    }

    public long Count
    {
      get
      {
        // Returns 0 when the parent holds too few counts; for example, Index 3 with three counts
        // stored reads 0.
        if (ParentModel.Counts.Count <= Index)
        {
          return 0;
        }
        return ParentModel.Counts[Index];
      } 
    }
    #endregion

    private Brush _colour;
    private int _number;
    private int _index;

    /// <summary>
    /// Count has no setter, so raising this notification is how bindings learn of a new value.
    /// </summary>
    internal void UpdateCount()
    {
      NotifyPropertyChanged("Count");
    }
  }
}
