/*
 * Backs one row in the counts list, standing for a counter, a count line, or both. It supplies the
 * row's name, type letter, text colour and selection background, and binds Remove and Edit
 * commands. Removal takes one of two paths, chosen by the build of the group's master unit. Newer
 * builds confirm with the user and remove the counter with its associated entities, refusing when
 * other counters depend on it. Older builds remove the count line directly. After removal, the
 * whole group's counter, count-line and CAN IO settings are rebuilt and written to the master
 * through a flash worker. That worker's progress and completion drive the parent's ProcessControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Translations.Resources;
using PeopleCounterSetupTool.Helpers;
using System.Windows.Input;
using PeopleCounterModel;
using PeopleCounterModel.Comms.Helpers;
using PeopleCounterSetupTool.Validators;

namespace PeopleCounterSetupTool.ViewModels
{
    public class IndividualCountViewModel : ViewModelBase
    {
        public delegate void EditCounterClicked( Object counter );
        /// <summary>
        /// Raised by EditCounter with the counter model, which is null for a row built only from a
        /// count line.
        /// </summary>
        public event EditCounterClicked EditCounterClickedEvent;

        #region private members
        /// <summary>
        /// Either this or m_countlineModel may be null; Name checks them in that order.
        /// </summary>
        private readonly IndividualCounterModel m_counterModel;
        private readonly IndividualCountLineModel m_countlineModel;
        private readonly CANIOChannelModel m_canIOChannelModel;
        private readonly CountsViewModel m_parentModel;
        /// <summary>
        /// Built once in the constructor with a single entries task and reused for every delete
        /// started from this row.
        /// </summary>
        private readonly FlashCommsHelper m_flashCommsHelper;
        private SolidColorBrush m_backgroundBrush;
        private bool m_selectedOnGUI;
        private long m_countValue;
        #endregion
        #region public members
        #region ICommands
        public ICommand RemoveCommand { get; set; }
        public ICommand EditCommand { get; set; }
        #endregion
        /// <summary>
        /// Falls back from counter name to line name to an empty string when neither model is set.
        /// </summary>
        public String Name
        {
            get
            {
                if ( m_counterModel != null )
                {
                    return m_counterModel.CounterName;
                }
                else
                {
                    if ( m_countlineModel != null )
                    {
                        return m_countlineModel.Name;
                    }
                }

                return "";
            }
        }
        public IndividualCounterModel Counter
        {
            get
            {
                return m_counterModel;
            }
        }
        internal IndividualCountLineModel Line
        {
            get
            {
                return m_countlineModel;
            }
        }
        /// <summary>
        /// White text only for BASIC_LINE counters whose line Number is one of the three listed
        /// values; every other row, including rows without a counter, uses black.
        /// </summary>
        public SolidColorBrush TextColour
        {
            get
            {
                if ( m_counterModel != null )
                {
                    if ( m_counterModel.CounterType == AvailableCounterTypes.BASIC_LINE )
                    {
                        if (( m_countlineModel.Number == 7170 ) || ( m_countlineModel.Number == 7186 ) || ( m_countlineModel.Number == 7194 ))
                        {
                            return Application.Current.Resources["Pritara White"] as SolidColorBrush;
                        }
                    }
                }

                return Application.Current.Resources[ "Pritara Black" ] as SolidColorBrush;
            }
        }
        public SolidColorBrush BackgroundBrush
        {
            get
            {
                return m_backgroundBrush;
            }
        }
        /// <summary>
        /// BackgroundBrush has no setter, so this setter swaps the brush and raises its change
        /// itself, even when the value is unchanged.
        /// </summary>
        public bool SelectedOnGUI
        {
            get
            {
                return m_selectedOnGUI;
            }
            set
            {
                m_selectedOnGUI = value;
                if ( m_selectedOnGUI )
                { 
                    m_backgroundBrush = Application.Current.Resources[ "GreyBrush" ] as SolidColorBrush;
                }
                else
                {
                    m_backgroundBrush = Application.Current.Resources[ "Pritara White" ] as SolidColorBrush;
                }
                NotifyPropertyChanged( "BackgroundBrush" );
            }
        }
        /// <summary>
        /// Gives one character per counter type; a type not listed, or a row without a counter,
        /// shows an empty string.
        /// </summary>
        public String TempIcon
        {
            get
            {
                if ( m_counterModel != null )
                {
                    switch ( m_counterModel.CounterType )
                    {
                        case AvailableCounterTypes.BASIC_LINE:
                            return "B";
                        case AvailableCounterTypes.ALTERNATIVE:
                            return "A";
                        case AvailableCounterTypes.SEQUENTIAL:
                            return "S";
                        case AvailableCounterTypes.BASIC_EXTERNAL:
                            return "E";
                        case AvailableCounterTypes.SUMMATION:
                            return "=";
                        case AvailableCounterTypes.CUSTOM:
                            return "C";
                    }
                }

                return "";
            }
        }
        public long CountValue
        {
            get
            {
                return m_countValue;
            }
            set
            {
                m_countValue = value;
                NotifyPropertyChanged( "CountValue" );
            }
        }
        #endregion
        #region internal void's
        /// <summary>
        /// The flash helper's handlers and task must be registered before StartFlashCommsOperation
        /// is called in DeleteCounter. The initial white background matches the unselected state
        /// that SelectedOnGUI would set.
        /// </summary>
        internal IndividualCountViewModel( CountsViewModel parentModel , IndividualCounterModel cm , IndividualCountLineModel clm , CANIOChannelModel cioc )
        {
            FlashCommsHelperSetEntriesTask writeFlashSettingsTask = new FlashCommsHelperSetEntriesTask();

            m_flashCommsHelper = new FlashCommsHelper();
            m_flashCommsHelper.AddCompleteHandler( WriteFlashSettingsComplete );
            m_flashCommsHelper.AddProgressHandler( WriteFlashSettingsProgress );
            m_flashCommsHelper.AddTask( writeFlashSettingsTask );

            m_parentModel = parentModel;
            m_counterModel = cm;
            m_countlineModel = clm;
            m_canIOChannelModel = cioc;

            RemoveCommand = new DelegateCommand( RemoveCounter , CanRemoveCounter );
            EditCommand = new DelegateCommand( EditCounter , CanEditCounter );

            m_backgroundBrush = Application.Current.Resources[ "Pritara White" ] as SolidColorBrush;
        }

        /// <summary>
        /// Raises the change without altering the value, so bindings re-read CountValue after the
        /// underlying count changes elsewhere.
        /// </summary>
        internal void UpdateCountValue()
        {
            NotifyPropertyChanged( "CountValue" );
        }

        internal void RemoveCounter( object obj )
        {
            String message;

            if ( BuildVersionValidator.BuildRevisionGreaterThan( m_parentModel.Model.CurrentVirtualBlackfinGroup.Master , BuildVersionValidator.CANIOSupportMinBuildVersion ) )
            {
                message = Translations.Resources.Translations.COUNTS_DIALOG_REMOVE_COUNTER_WARNING;
                // The counts are reset from the ground plane only after the user picks OK and
                // DeleteCounter succeeds; Cancel, or a refusal because of dependants, leaves
                // everything unchanged.
                m_parentModel.ShowMessageBox( message , MessageBoxButton.OKCancel , false , (o, r) =>
                    {
                        if ( r == MessageBoxResult.OK )
                        {
                            if ( DeleteCounter() )
                            {
                                m_parentModel.ResetCountsFromGroundPlane();
                            }
                        }
                    }
                    );
            }
            else
            {
                // Older builds get no confirmation and no count reset, and the return value is
                // ignored.
                DeleteCounter();
            }
        }

       private bool DeleteCounter()
       {
            // Repeats the build check so the removal call matches the path RemoveCounter chose.
            if ( BuildVersionValidator.BuildRevisionGreaterThan( m_parentModel.Model.CurrentVirtualBlackfinGroup.Master , BuildVersionValidator.CANIOSupportMinBuildVersion ) )
            {
                VirtualBlackfinGroup.CounterCountlineRemoveResult ccrs = null;
                ccrs = m_parentModel.Model.CurrentVirtualBlackfinGroup.RemoveCounterAndAssociatedEntities( m_counterModel );

                // With dependants nothing is removed or written, and the caller sees false. Each
                // name is prefixed with ", ", so dependants A and B append ", A, B" to the error
                // text.
                if ( ccrs.State == VirtualBlackfinGroup.CounterCountlineRemoveResult.CCRSState.DEPENDANTS )
                {
                    // Some counter is dependent ..
                    String str = String.Empty;
                    foreach ( var c in ccrs.Dependants )
                    {
                        str = str + ", " + c.CounterName;
                    }

                    m_parentModel.ShowMessageBox( Translations.Resources.Translations.DELETE_REGISTER_ERROR + str );
                    return false;
                }
            }
            else
            {
                // Remove the counter line - because counter has been created from CAN IO ...
                m_parentModel.Model.CurrentVirtualBlackfinGroup.RemoveCountLineNotAssociatedCounter( m_countlineModel );
            }

            // The parent is told the delete is starting before the flash write begins.
            m_parentModel.CallStartDeleteCounter( this );

            // Only the master unit is targeted. Entries for every remaining counter and count line
            // are regenerated for the master's build, so the write carries the group's full
            // current configuration, not just the removal.
            var payload = new FlashCommsHelperPayload();
            payload.VBFs.Add( m_parentModel.Model.CurrentVirtualBlackfinGroup.Master );
            payload.FlashEntries.AddRange( m_parentModel.Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries( m_parentModel.Model.CurrentVirtualBlackfinGroup.Master.Build ) );
            payload.FlashEntries.AddRange( m_parentModel.Model.CurrentVirtualBlackfinGroup.CountLines.CreateFlashEntries( m_parentModel.Model.CurrentVirtualBlackfinGroup.Master.Build ) );
            // Add in all the CAN IO settings
            payload.FlashEntries.AddRange( m_parentModel.Model.CurrentVirtualBlackfinGroup.CANIO.GetFlashSettings() );
            
            // Add a dummy entry to control REBOOT on burn process ..
            payload.FlashEntries.Add( new DorlaTia.BlackfinCore.BlackfinFlashEntry { KeyID = 0xFFFF } );

            // Runs asynchronously; true means the write was started, not that it finished. The
            // outcome lands in WriteFlashSettingsComplete.
            m_flashCommsHelper.StartFlashCommsOperation( payload );
            return true;
        }
        #endregion
        #region private void's
        /// <summary>
        /// There are three outcomes. An error shows a message and ends the process when the dialog
        /// closes. A non-null Result asks the parent to retry the delete. A null Result refreshes
        /// all view models and ends the process.
        /// </summary>
        private void WriteFlashSettingsComplete( object obj , RunWorkerCompletedEventArgs args )
        {
            if ( args.Error != null )
            {
                m_parentModel.ShowMessageBox( "Removing register failed." , MessageBoxButton.OK , true , ( o , ox ) => { m_parentModel.ProcessControl.EndProcess(); } );
                return;
            }
            
            if ( args.Result != null )
            {
                m_parentModel.CallRetryDeleteCounter();
            }
            else
            {
                m_parentModel.Model.UpdateViewModels();
                m_parentModel.ProcessControl.EndProcess();
            }
        }

        /// <summary>
        /// Progress of the flash write goes straight to the parent's process display.
        /// </summary>
        private void WriteFlashSettingsProgress( object obj , ProgressChangedEventArgs e )
        {
            m_parentModel.ProcessControl.UpdateProgress( e.ProgressPercentage );
        }

        /// <summary>
        /// Availability of Remove is decided entirely by the parent view model.
        /// </summary>
        internal bool CanRemoveCounter( object obj )
        {
            return m_parentModel.CanRemoveCounter();
        }

        internal void EditCounter( object obj )
        {
            if ( this.EditCounterClickedEvent != null )
            {
                // Send the counter model ...
                this.EditCounterClickedEvent( m_counterModel );
            }
        }

        /// <summary>
        /// Edit is always enabled, even when the row has no counter model.
        /// </summary>
        internal bool CanEditCounter( object obj )
        {
            return true;
        }
        #endregion
    }

    /// <summary>
    /// Extends IndividualCounterViewModel, not the row class above, and only adds a flag stored
    /// exactly as passed to the constructor.
    /// </summary>
    public class IndividualSumCounterViewModel : IndividualCounterViewModel
    {
        public bool NegativeContribution { get; set; }

        internal IndividualSumCounterViewModel( IndividualCounterModel model , bool negativeContribution ) : base( model )
        {
            NegativeContribution = negativeContribution;
        }
    }
}
