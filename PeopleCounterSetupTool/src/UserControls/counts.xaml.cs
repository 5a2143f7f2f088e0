/*
 * Binds a counts view model to this control and passes reset and selection actions to it.
 * Assigning ViewModel sets the data context and subscribes to two view-model events; every handler
 * uses the view model, so it must be assigned first. In system-count mode, the reset button stays
 * disabled from the click until the view model reports completion.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PeopleCounterSetupTool.ViewModels;

namespace PeopleCounterSetupTool.UserControls
{
  public partial class Counts : UserControl
  {
    CountsViewModel m_viewModel;

    internal CountsViewModel ViewModel 
    { 
      get 
      { 
        return m_viewModel; 
      }
      set 
      { 
        m_viewModel = value;
        DataContext = m_viewModel;
        m_viewModel.ResetCountsCompleteEvent += new CountsViewModel.ResetCountsCompleteDelegate(ResetCountsComplete);
        m_viewModel.DisableResetCountsButton += () => { ResetCounts.IsEnabled = false; };

        // The audit radio button starts checked only when system counts are off.
        rbAudit.IsChecked = !m_viewModel.SystemCounts;
      } 
    }

    public Counts()
    {        
      InitializeComponent();
    }

    #region event handlers
    private void OnResetCounts(object sender, RoutedEventArgs e)
    {
      if (m_viewModel.SystemCounts)
      { 
        ResetCounts.IsEnabled = false; 
        m_viewModel.ResetCounts(); 
      }
      else
        m_viewModel.ResetCounts(); 
    }
    #endregion

    private void ResetCountsComplete(bool pass)
    {
      // Re-enables the button whatever the value of pass.
      ResetCounts.IsEnabled = true;
    }

    private void rbSystem_Checked(object sender, RoutedEventArgs e)
    {
      if ((sender as RadioButton).IsChecked.Value)
        { ViewModel.SystemCounts = true; }
      else
        { ViewModel.SystemCounts = false; }
    }

    private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      var tb = sender as TextBlock;
      var selectedName = tb.DataContext as IndividualCountViewModel;

      foreach (var count in ViewModel.Counters)
      {
        // Matching is by name, so every counter sharing the clicked name is marked and all others
        // are cleared.
        if (count.Name == selectedName.Name)
          count.SelectedOnGUI = true;
        else
          count.SelectedOnGUI = false;
      }
    }
  }
}
