/*
 * Keeps the ground-plane screen's view-model collections in step with the current virtual Blackfin
 * group in the model, and pushes count-line changes back to the master unit. The virtual Blackfin
 * and count-line collections are rebuilt from the model each time their getters run, so raising a
 * property-changed notification is enough to refresh them. Count-line edits and deletions end in
 * UpdateCountLines, which builds flash entries and hands them to a GroundPlaneHelper worker. The
 * worker's progress and completion callbacks drive the ProcessControl, so ProcessControl must be
 * assigned before any count-line update starts.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JaldeRix;
using DorlaTia;
using System.Windows;
using DorlaTia.BlackfinCore;
using System.ComponentModel;
using System.Windows.Media;
using Translations;
using PeopleCounterSetupTool.Helpers;
using Global;
using PeopleCounterSetupTool.Validators;

/*
 Quick Overview:
 This view model relates to the Ground plane UI section. Its main responsibility is the handling of all countlines on
 the ground plane UI. Takes a model as it's parameter and an event is bound to fire when the user clicks upon a virtual FOV.
 UpdateVirtualBlackFins clears and updates the virtual fovs field(s)
*/
namespace PeopleCounterSetupTool.ViewModels
{
    public class GroundPlaneViewModel : PeopleCounterViewModelBase
    {
        #region Events

        public event FOVClicked FOVClickedEvent;
        internal event ValidationCameraClickedHandler ValidationCameraClicked;

        #endregion

        #region Fields

        /// <summary>
        /// Holds the same collection instance for the whole life of the view model; the
        /// VirtualBlackfins getter refills it in place instead of replacing it.
        /// </summary>
        private readonly ObservableCollection<IFOV> m_virtualBlackfins = new ObservableCollection<IFOV>();
        private GroundPlaneHelper m_groundPlaneHelper = new GroundPlaneHelper();

        #endregion

        #region Constructor

        internal GroundPlaneViewModel(PeopleCounterModel.PeopleCounterModelMain model, DisplayDialogHandler handler)
            : base(model, handler)
        {
            // Both callbacks are registered for COUNTLINE_UPDATE only, so they fire for the work
            // started by StartUpdateCountlines.
            m_groundPlaneHelper.AddCompleteHandler(GroundPlaneHelper.GroundPlaneHelperType.COUNTLINE_UPDATE, CountlineUpdateCompleted);
            m_groundPlaneHelper.AddProgressHandler(GroundPlaneHelper.GroundPlaneHelperType.COUNTLINE_UPDATE, CountlineUpdateProgress);


            Pathmaps = new ObservableCollection<PathmapWrapper>()
            { 
            };
            GroundplaneZoom = 1;
            // Each handler reads VirtualBlackfins, which rebuilds the view models first, so the
            // streaming flag is set on the fresh instances.
            model.SwitchOnStreams += () =>
                {
                    foreach (VirtualBlackfinViewModel model_loc in VirtualBlackfins)
                    {
                        model_loc.Streaming = true;
                    }
                };
            model.SwitchOffStreams += () =>
            {
                foreach (VirtualBlackfinViewModel model_loc in VirtualBlackfins)
                {
                    model_loc.Streaming = false;
                }
            };
        }

        #endregion

        public ObservableCollection<IFOV> VirtualBlackfins 
        { 
            get
            {
                // Old view models are unwired before being discarded; this runs even when there is
                // no current group, in which case the unwired items stay in the collection.
                foreach (VirtualBlackfinViewModel model_loc in m_virtualBlackfins)
				{
					model_loc.UnWire();
				}

                if (Model != null && Model.CurrentVirtualBlackfinGroup != null)
                {
					// Boards named "ValCam" are left out of this collection; each remaining model
					// gets a new VirtualBlackfinViewModel on every read.
					IEnumerable<VirtualBlackfinViewModel> n_virtualBlackfins = 
                        Model.CurrentVirtualBlackfinGroup.AllVirtualBlackfins.Where(vbf => vbf.Board != "ValCam").Select(vbf => new VirtualBlackfinViewModel(vbf, true));
                    m_virtualBlackfins.Clear();

                    foreach (VirtualBlackfinViewModel model_loc in n_virtualBlackfins)
                    {
                        m_virtualBlackfins.Add(model_loc);
                    }
                }
                return m_virtualBlackfins;
            } 
        }

        private ObservableCollection<IndividualCountLineViewModel> m_countLines;
 
        public ObservableCollection<IndividualCountLineViewModel> Countlines
        {
            get
            {
                // A new collection is built on every read, so each access reflects the model's
                // current lines and counters.
                m_countLines = new ObservableCollection<IndividualCountLineViewModel>();
                if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null)
                {
                    foreach (PeopleCounterModel.IndividualCountLineModel model in this.Model.CurrentVirtualBlackfinGroup.CountLines.CountLines)
                    {
                        PeopleCounterModel.IndividualCounterModel counter = null;
                        // Finds the first BASIC_LINE counter whose script refers to this line as
                        // an L operand with the same index; for line index 3 that is an operand of
                        // type L and index 3. When no counter matches, counter stays null.
                        foreach (PeopleCounterModel.IndividualCounterModel counterloop in Model.CurrentVirtualBlackfinGroup.Counters.Counters)
                        {
                            if (counterloop.CounterType == PeopleCounterModel.AvailableCounterTypes.BASIC_LINE)//BASIC COUNTER
                            {
                                if (counterloop.CounterScript.ContainsOperand(new PeopleCounterModel.CounterScriptOperand() { OperandType = PeopleCounterModel.CounterScriptOperand.OP.L, OperandIndex = model.Index }))
                                {
                                    counter = counterloop;
                                    break;
                                }
                            }
                        }

                        IndividualCountLineViewModel viewmodel = new IndividualCountLineViewModel(this, this.Model, model, counter);
                        m_countLines.Add(viewmodel);
                    }
                }

                return m_countLines;
            }
        }

        /// <summary>
        /// Reads Countlines twice, and each read builds fresh view models from the model.
        /// </summary>
        public int EnabledLines()
        {
            int count = 0;
            if (Countlines != null)
            {
                foreach (IndividualCountLineViewModel line in Countlines)
                {
                    if (line.Enabled)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Returns true only when the line is deleted straight away. In the confirmation paths it
        /// returns false at once, and the deletion, count reset and device update happen later in
        /// the dialog callback if the user picks OK.
        /// </summary>
        public bool DeleteCountLine(IndividualCountLineViewModel l)
        {
            if (Model != null && Model.CurrentVirtualBlackfinGroup != null)
            {
                // On masters newer than the CAN I/O minimum build, a line tied to a basic counter
                // needs extra checks.
                if (BuildVersionValidator.BuildRevisionGreaterThan(Model.CurrentVirtualBlackfinGroup.Master, BuildVersionValidator.CANIOSupportMinBuildVersion))
                {
                    PeopleCounterModel.IndividualCounterModel counter = Model.CurrentVirtualBlackfinGroup.GetBasicCounterForLine(l.Model);
                    if (counter != null)
                    {
                        // The last enabled counter cannot be removed along with its line, so the
                        // request is refused.
                        if (Model.CurrentVirtualBlackfinGroup.IsOnlyCounterEnabled(counter))//If this line has the basic counter and it is the only enabled
                        {
                            ShowMessageBox(Translations.Resources.Translations.REMOVE_BASIC_COUNTER_LINE_FAIL);
                            return false;
                        }
                        else
                        {
                            ShowMessageBox(Translations.Resources.Translations.COUNTS_DIALOG_REMOVE_LINE_WARNING,
                                MessageBoxButton.OKCancel, false, new DialogClosedHandler((object o, MessageBoxResult r) =>
                                {
                                    if (r == MessageBoxResult.OK)
                                    {
                                        if (l.Delete())
                                        {
                                            if (this.ResetCounts != null)
                                            {
                                                ResetCounts();
                                            }
                                            UpdateCountLines();
                                        }
                                    }
                                }));
                            return false;
                        }
                    }
                }
                else
                {
                    ShowMessageBox(Translations.Resources.Translations.COUNTS_DIALOG_REMOVE_LINE_WARNING,
                        MessageBoxButton.OKCancel, false, new DialogClosedHandler((object o, MessageBoxResult r) =>
                        {
                            if (r == MessageBoxResult.OK)
                            {
                                if (l.Delete())
                                {
                                    if (this.ResetCounts != null)
                                    {
                                        ResetCounts();
                                    }
                                    UpdateCountLines();
                                }
                            }
                        }));
                    return false;
                }
                // Reached on newer builds when the line has no basic counter: it is deleted
                // without a prompt, and no count reset or device update is started here.
                if (l.Delete())
                {
                    return true;
                }
            }
            return false;
        }

        internal void NotifyCountlines()
        {
            NotifyPropertyChanged("Countlines");
        }

	    internal void SetValidationCameraClicked(VirtualBlackfin v)
	    {
		    if(ValidationCameraClicked != null){
				ValidationCameraClicked(v);
		    }
	    }

        #region Properties

        /// <summary>
        /// Optional callback; it is checked for null before being invoked after a confirmed
        /// deletion.
        /// </summary>
        public System.Action ResetCounts;

        private ProcessControlButton RetryButton;
        private ProcessControlButton CloseButton;

	    public ProcessControl _processControl;

	    public ProcessControl ProcessControl
	    {
		    get
		    {
			    return _processControl;
		    }

		    // Setting the control also creates the Retry and Close buttons that
		    // CountlineUpdateCompleted shows on failure, so this must happen before any update
		    // finishes.
		    set
		    {
			    _processControl = value;
			    RetryButton = new ProcessControlButton();
			    RetryButton.ButtonText = "Retry";
			    // Retry starts the same count-line push again from the model's current state.
			    RetryButton.ProcessControlButtonEvent += () =>
			    {
					ProcessControl.StartProcess("Altering line");
				    UpdateCountLines();
			    };
			    CloseButton = new ProcessControlButton();
			    CloseButton.ButtonText = "Close";
			    CloseButton.CloseOnClick = true;
			    CloseButton.ProcessControlButtonEvent += () =>
			    {
				    ProcessControl.EndProcess();
			    };
		    }
	    }

        internal void UpdateVirtualBlackfins()
        {
            
            // The first two getters rebuild on read, so these notifications make bound views pick
            // up fresh view models.
            NotifyPropertyChanged("VirtualBlackfins");
            NotifyPropertyChanged("Countlines");
            NotifyPropertyChanged("ValidationCamera");
        }

        internal void UpdatePathMaps()
        {
            // Cleared first so repeated calls do not duplicate maps; each map's fields are copied
            // into a new wrapper keyed by its ID.
            Pathmaps.Clear();
            List<PathMapData> pathmaps = Model.CurrentVirtualBlackfinGroup.Master.WorldPosition.PathMaps;
            foreach (PathMapData map in pathmaps)
            {
                Pathmaps.Add(new PathmapWrapper(map.ID)
                    {
                        Height = map.Height,
                        InitNFmax = map.InitNFmax,
                        InitNMap = map.InitNMap,
                        PathFmax = map.PathFmax,
                        PathMap = map.PathMap,
                        Width = map.Width,
                        X=map.X,
                        Y=map.Y
                    });
            }
            NotifyPropertyChanged("Pathmaps");
        }

        public ObservableCollection<PathmapWrapper> Pathmaps { get; set; }

        private bool _pathMapping;
        public bool PathMapping 
        { 
            get
            {
                return _pathMapping;
            }

            set
            {
                _pathMapping = value;
                NotifyPropertyChanged("PathMapping");
            }
        }

        public bool ValcamVis
        {
            get
            {
                // Visible only when a group is loaded and it has at least one video unit.
                if (Model.CurrentVirtualBlackfinGroup != null && Model.CurrentVirtualBlackfinGroup.VideoUnits.Count != 0)
                {
                    return true;
                }
                return false;
            }
        }

        public void UpdateValcamVis()
        {
            NotifyPropertyChanged("ValcamVis");
        }

        private TranslateTransform renderTransform;

        public TranslateTransform RenderTransForm
        {
            get
            {
                return renderTransform;
            }

            set
            {
                renderTransform = value;
                NotifyPropertyChanged("RenderTransForm");
            }
        }

        private double groundplaneZoom;

        public double GroundplaneZoom
        {
            get
            {
                return groundplaneZoom;
            }
            set
            {
                groundplaneZoom = value;
                NotifyPropertyChanged("GroundplaneZoom");
            }
        }

        public UnitOfMeasurement Units
        {
            get
            {
                // The value comes from the global setting; UnitChanged raises the notification
                // that makes bindings re-read it.
                return GlobalData.CurrentUnitsOfMeasurement;
            }
            set
            {
            }
        }
        #endregion

        #region Methods

        internal void UpdateCountLines()
        {
			// The progress display starts even when no group or master is loaded, in which case no
			// worker is started.
			ProcessControl.StartProcess("Altering line");

            if (this.Model != null && this.Model.CurrentVirtualBlackfinGroup != null && this.Model.CurrentVirtualBlackfinGroup.Master != null)
            {
	            // Count-line entries are added before counter entries, both built for the master's
	            // build, into a single update for the master.
	            PeopleCounterModel.FlashEntriesUpdate update = new PeopleCounterModel.FlashEntriesUpdate { VBF = Model.CurrentVirtualBlackfinGroup.Master, Entries = new List<BlackfinFlashEntry>() };
	            update.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.CountLines.CreateFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.Build));
	            update.Entries.AddRange(Model.CurrentVirtualBlackfinGroup.Counters.CreateFlashEntries(Model.CurrentVirtualBlackfinGroup.Master.Build));

	            m_groundPlaneHelper.StartUpdateCountlines(update);
            }
	    }

	    void CountlineUpdateCompleted(object sender, RunWorkerCompletedEventArgs e)
	    {
		    // A non-null worker result counts as success; a null result shows the failure text
		    // with the Retry and Close buttons.
		    if (e.Result != null)
		    {
				ProcessControl.EndProcess();
			    NotifyPropertyChanged("Countlines");
		    }
		    else
		    {
				ProcessControl.EndProcess("Failed to alter line.", RetryButton, CloseButton);
			    
		    }
	    }

        void CountlineUpdateProgress(object sender, ProgressChangedEventArgs e)
        {
			ProcessControl.UpdateProgress(e.ProgressPercentage);
        }

        public void SettingsClicked(IFOV fov)
        {
            if (this.FOVClickedEvent != null)
            {
                // The cast means fov must be a VirtualBlackfinViewModel.
                this.FOVClickedEvent((VirtualBlackfinViewModel)fov);
            }
        }

        public void UnitChanged(UnitOfMeasurement unit)
        {
            NotifyPropertyChanged("Units");
        }

        #endregion

        public delegate void FOVClicked(VirtualBlackfinViewModel vbf);
        public delegate void CountLineDialog(IndividualCountLineViewModel l);

        public event CountLineDialog ShowCountLineSettingsDialog;

        public void DisplayCountLineSettingsDialog(IndividualCountLineViewModel line)
        {
            if (this.ShowCountLineSettingsDialog != null)
            {
                this.ShowCountLineSettingsDialog(line);
            }
        }
        internal delegate void ValidationCameraClickedHandler(VirtualBlackfin vbf);
    }
}
