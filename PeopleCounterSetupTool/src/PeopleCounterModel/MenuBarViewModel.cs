/*
 * Runs three background jobs against the model's current virtual Blackfin group and re-raises
 * their worker callbacks as simple events for the menu bar view: making all units permanent, a
 * backup pre-check and a post-check. The constructor ties each helper worker's completion and
 * progress callbacks to private handlers. Those handlers turn progress into a percentage and
 * completion into a pass flag. The backup file itself is written synchronously by EndBackup
 * through the model's file operations. This class does not enforce the order of StartBackup,
 * EndBackup and StartPostCheck; callers sequence them from the events.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DorlaTia.BlackfinCore;
using JaldeRix;
using PeopleCounterSetupTool.Helpers;
using PeopleCounterSetupTool.ViewModels;
using Translations.Resources;

namespace PeopleCounterModel
{
    public class MenuBarViewModel : PeopleCounterViewModelBase 
    {
        /// <summary>
        /// Result of GetBackboardType, chosen from the master unit's Board string.
        /// </summary>
        public enum BACKBOARD_TYPE
        {
            IP, RELAY, UNSUPPORTED
        }

        internal delegate void MakeAllPermProgressDelegate( int percent );
        internal delegate void PostBackupProgressDelegate( int percent );
        internal delegate void PreCheckProgressDelegate( int percent );

        internal delegate void MakeAllPermCompleteDelegate( bool pass );
        internal delegate void PostBackupCompleteDelegate( bool pass );
        internal delegate void PreCheckCompleteDelegate( bool pass );

        /// <summary>
        /// Each event is null when nothing is subscribed, so every handler below checks before
        /// raising it.
        /// </summary>
        internal event MakeAllPermCompleteDelegate MakeAllPermCompleteEvent;
        internal event MakeAllPermProgressDelegate MakeAllPermProgressEvent;
        internal event PreCheckCompleteDelegate PreCheckCompleteEvent;
        internal event PreCheckProgressDelegate PreCheckProgressEvent;
        internal event PostBackupCompleteDelegate PostBackupCompletedEvent;
        internal event PostBackupProgressDelegate PostBackupProgressedEvent;

        public ObservableCollection<MenuBarMenuItem> MenuItems { get; set; }

        private MenuBarHelper m_menuBarHelper = new MenuBarHelper();
        private BackupHelper m_backupHelper = new BackupHelper();

        /// <summary>
        /// Handlers are registered here, before any Start call, so no worker completion or progress
        /// can be raised without reaching these events; MenuItems starts empty.
        /// </summary>
        internal MenuBarViewModel( PeopleCounterModelMain model , DisplayDialogHandler handler ) : base( model, handler )
        {
            m_menuBarHelper.AddCompleteHandler( MenuBarHelper.MenuBarHelperWorkerType.MAKE_ALL_PERM, MakeAllPermComplete );
            m_menuBarHelper.AddProgressHandler( MenuBarHelper.MenuBarHelperWorkerType.MAKE_ALL_PERM, MakeAllPermProgress );

            m_backupHelper.AddCompleteHandler( BackupHelper.BackupHelperType.PRE_CHECK , PreCheckComplete );
            m_backupHelper.AddProgressHandler( BackupHelper.BackupHelperType.PRE_CHECK , PreCheckProgress );

            m_backupHelper.AddCompleteHandler( BackupHelper.BackupHelperType.POST_CHECK , PostCheckComplete );
            m_backupHelper.AddProgressHandler( BackupHelper.BackupHelperType.POST_CHECK , PostCheckProgress );

            MenuItems = new ObservableCollection<MenuBarMenuItem>();
        }
        
        private void m_backupHelper_PostBackupProgressEvent( int percent )
        {
            if ( this.PostBackupProgressedEvent != null )
            {
                this.PostBackupProgressedEvent( percent );
            }
        }

        /// <summary>
        /// Returns as soon as the worker starts; the outcome arrives through
        /// MakeAllPermProgressEvent and MakeAllPermCompleteEvent.
        /// </summary>
        internal void MakeAllPerm()
        {
            m_menuBarHelper.StartPermAllUnitsWorker( Model.CurrentVirtualBlackfinGroup );
        }

        internal void StartBackup()
        {
            m_backupHelper.StartPreCheck( Model.CurrentVirtualBlackfinGroup );
        }

        /// <summary>
        /// Unlike the Start methods this blocks and reports success directly, returning whatever
        /// BackupFile returns for the current group.
        /// </summary>
        internal bool EndBackup()
        {
            if ( Model.FileOps.BackupFile( Model.CurrentVirtualBlackfinGroup ) == true )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Its results come back as PostBackupProgressedEvent and PostBackupCompletedEvent through
        /// PostCheckProgress and PostCheckComplete.
        /// </summary>
        internal void StartPostCheck()
        {
            m_backupHelper.StartPostCheck( Model.CurrentVirtualBlackfinGroup );
        }

        /// <summary>
        /// Throws when no model is attached; otherwise compares the master's Board exactly and
        /// case-sensitively, so "IP" gives IP, "Relay" gives RELAY, and anything else, e.g.
        /// "relay", gives UNSUPPORTED.
        /// </summary>
        internal BACKBOARD_TYPE GetBackboardType()
        {
            if ( Model == null )
            {
                throw new Exception( "MenuBarViewModel FlipLineN model null" );
            }

            if ( "IP" == Model.CurrentVirtualBlackfinGroup.Master.Board )
            {
                return BACKBOARD_TYPE.IP;
            }
            else if ( "Relay" == Model.CurrentVirtualBlackfinGroup.Master.Board )
            {
                return BACKBOARD_TYPE.RELAY;
            }
            else
                return BACKBOARD_TYPE.UNSUPPORTED;
        }

        /// <summary>
        /// Pass is true only when the worker raised no error and set a result; a worker that
        /// finishes without error but leaves Result null reports false.
        /// </summary>
        private void PreCheckComplete( object sender , System.ComponentModel.RunWorkerCompletedEventArgs e )
        {
            if ( this.PreCheckCompleteEvent != null )
            {
                this.PreCheckCompleteEvent( e.Error == null && e.Result != null );
            }
        }

        private void PreCheckProgress( object sender , System.ComponentModel.ProgressChangedEventArgs e )
        {
            if ( this.PreCheckProgressEvent != null )
            {
                this.PreCheckProgressEvent( e.ProgressPercentage );
            }
        }

        /// <summary>
        /// The post-check worker feeds the PostBackup events, using the same pass rule as the
        /// pre-check.
        /// </summary>
        private void PostCheckComplete( object sender , System.ComponentModel.RunWorkerCompletedEventArgs e )
        {
            if ( this.PostBackupCompletedEvent != null )
            {
                this.PostBackupCompletedEvent( e.Error == null && e.Result != null );
            }
        }

        private void PostCheckProgress( object sender , System.ComponentModel.ProgressChangedEventArgs e )
        {
            if ( this.PostBackupProgressedEvent != null )
            {
                this.PostBackupProgressedEvent( e.ProgressPercentage );
            }
        }

        private void MakeAllPermComplete( object sender , RunWorkerCompletedEventArgs e )
        {
            if ( this.MakeAllPermCompleteEvent != null )
            {
                this.MakeAllPermCompleteEvent( e.Error == null && e.Result != null );
            }
        }

        private void MakeAllPermProgress( object sender , ProgressChangedEventArgs e )
        {
            if ( this.MakeAllPermProgressEvent != null )
            {
                this.MakeAllPermProgressEvent( e.ProgressPercentage );
            }
        }
    }
}
