using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;

using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.UserControls
{
    /// <summary>
    /// The video panel displays MJPEG frames within a popup window.
    /// 
    /// It does NOT control any registry values, nor has any management of the Recording state or device state.
    /// 
    /// It does COMMUNICATE with the blackfin to start and stop the stream based
    /// on the UI's directions.
    /// </summary>
    public partial class VideoPanel : UserControl, INotifyPropertyChanged
    {
        #region Other Fields
        /// <summary>
        /// Requires a delegate to bubble-up the action from clicking the "Cancel" button
        /// </summary>
        public delegate void DialogClosedHandler();
        public event DialogClosedHandler DialogClosed;
        protected void RaiseDialogClosedEvent()
        {
            if (DialogClosed != null)
                DialogClosed();
        }
        #endregion

        #region Main Properties
        /// <summary>
        /// Need to expose the current frame in a property so it can be used by others
        /// </summary>
        public BitmapSource CurrentFrame { get; private set; }

        /// <summary>
        /// The main blackfin entity, holds itself a pile of other classes for capabilities
        /// </summary>
        internal VirtualBlackfin VirtualBlackfin
        {
            get
            {
                return m_vbf;
            }
            set
            {
                // First remove all current handlers and change blackfins
                if (m_vbf != null)
                {
                    m_vbf.VideoCapabilities.VideoFrameReceivedEvent -= FrameReceived;
                    m_vbf.VideoCapabilities.PropertyChanged -= RecordingChanged;
                }
                m_vbf = value;

                // Then if we can get a video capability, add the handler
                if (value != null)
                {
                    if (value.VideoCapabilities != null)
                    {
                        value.VideoCapabilities.VideoFrameReceivedEvent += FrameReceived;
                        // The handler captures value and is removed when the blackfin changes; the status
                        // arrives on the comms thread, so the panel is updated on its own.
                        value.VideoCapabilities.PropertyChanged += RecordingChanged = delegate(object ox, PropertyChangedEventArgs ex)
                        {
                            if (ex.PropertyName == "IsRecording") Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                if (value.VideoCapabilities.IsRecording)
                                {
                                    VideoImage.Visibility = Visibility.Collapsed;
                                    RecordingGrid.Visibility = Visibility.Visible;
                                    FrameRateFail.Visibility = Visibility.Collapsed;

                                    // Stop our streaming if we have a stream
                                    if (m_backgroundFrameGetter.IsBusy)
                                    {
                                        // Recording and streaming are exclusive, so a running
                                        // stream is asked to stop. It ends after its current
                                        // request.
                                        m_backgroundFrameGetter.CancelAsync();
                                    }
                                }
                                else
                                {
                                    // Keeps the framerate error showing after recording ends,
                                    // rather than reverting to the video image.
                                    if (FrameRateFail.Visibility == Visibility.Collapsed)
                                        VideoImage.Visibility = Visibility.Visible;
                                    else
                                        VideoImage.Visibility = Visibility.Collapsed;

                                    RecordingGrid.Visibility = Visibility.Collapsed;
                                }

                                if (PropertyChanged != null)
                                {
                                    PropertyChanged(this, new PropertyChangedEventArgs("CanStart"));
                                    PropertyChanged(this, new PropertyChangedEventArgs("CanStop"));
                                }
                            }));
                        };
                    }
                }

                // Most importantly, update the visible state of all buttons
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }
        /// <summary>
        /// The VBF we are controlling
        /// </summary>
        private VirtualBlackfin m_vbf;

        /// <summary>
        /// This method will give us a callback for when a JPEG frame has been received
        /// </summary>
        private VideoCapabilities.VideoFrameReceivedHandler FrameReceived;
        private PropertyChangedEventHandler RecordingChanged;

        /// <summary>
        /// Used to track the recording status
        /// </summary>
        private Timer timer;

        #endregion Main Properties

        #region Constructor/Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public VideoPanel()
        {
            InitializeComponent();

            LayoutRoot.DataContext = this;

            // Some initial setup
            m_backgroundFrameGetter.DoWork += new DoWorkEventHandler(m_backgroundFrameGetter_DoWork);
            m_backgroundFrameGetter.RunWorkerCompleted += new RunWorkerCompletedEventHandler(m_backgroundFrameGetter_RunWorkerCompleted);
            m_backgroundFrameGetter.WorkerSupportsCancellation = true;

            // Setup the interrupt timer
            timer = new Timer((object o) =>
            {
                // We need to make sure we REALLY are feeling the blackfin
                if (VirtualBlackfin == null) return;
                {
                    // Sends a status request every second, starting after one second. IsRecording
                    // changes are handled by the PropertyChanged handler attached in the
                    // VirtualBlackfin setter.
                    VirtualBlackfin.VideoCapabilities.WriteGetRecordingStatus();
                }
            }, 
            null, 1000, 1000);

            // Create a reference to the delegate to handle the frame received event
            FrameReceived = (f) =>
            {
                // Only frames with SessionID 0 are shown. Other frames are ignored. Frames arrive on the
                // comms thread; the image is made and shown on the panel's thread.
                if (f.SessionID == 0) Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    CurrentFrame = f.Image;

                    // Fire off a notification that we have a new image if we are not recording (we don't want to waste memory during train runtime)
                    if (VideoImage.Visibility == Visibility.Visible)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("CurrentFrame"));
                    }
                }));
            };

            // A single transform is kept, so offsets accumulate across drags.
            Translate = new TranslateTransform();
        }
        #endregion

        #region Threading

        private BackgroundWorker m_backgroundFrameGetter = new BackgroundWorker();

        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync, which here is the
        /// UI thread, so the visibility changes are allowed.
        /// </summary>
        private void m_backgroundFrameGetter_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The result is false when no matching stream entry exists or a request failed. It is
            // true only after a cancellation.
            bool res = (bool)e.Result;

            if (res)
            {
                // This means that we successfully stopped recording
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CanStart"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CanStop"));
                }
            }
            // This means that is was unsuccessful, so let us show the error-screen so that we can indicate this to the user
            else
            {
                VideoImage.Visibility = Visibility.Collapsed;
                // Stays visible through later recording changes until Start or VideoPanelOpened
                // clears it.
                FrameRateFail.Visibility = Visibility.Visible;

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CanStart"));
                    PropertyChanged(this, new PropertyChangedEventArgs("CanStop"));
                }
            }
        }

        private void m_backgroundFrameGetter_DoWork(object sender, DoWorkEventArgs e)
        {
            // Find the "pointer" to the framepackets from the stream list
            StreamData framePacket = null;
            // If several entries carry this command code, the last one is used. If none match, the
            // worker reports false.
            foreach (StreamData sd in m_vbf.StreamList)
            {
                if (sd.commandcode == 0x33)
                {
                    framePacket = sd;
                }
            }

            // Report a failure if we cannot find the "framePacket" in the stream list
            if (framePacket != null)
            {
                while (true)
                {
                    if (m_backgroundFrameGetter.CancellationPending)
                        break;

                    // Each pass sends one stream request. The loop ends only on cancellation or on
                    // the first failed write.
                    if (!m_vbf.WriteSingleStreamRequest(framePacket))
                    {
                        e.Result = false;
                        return;
                    }
                }

                // A cancelled run ends here with true. Because e.Cancel is never set, reading
                // e.Result in the completed handler does not throw.
                e.Result = true;
            }
            else
            {
                e.Result = false;
            }
        }

        ~VideoPanel()
        {
            // The status poll keeps firing every second until this runs.
            if (timer != null)
                timer.Dispose();
        }
        #endregion Threading

        #region Main View/Model Methods


        public void VideoPanelOpened()
        {
            VideoImage.Visibility = Visibility.Visible;
            FrameRateFail.Visibility = Visibility.Collapsed;
            RecordingGrid.Visibility = Visibility.Collapsed;

            // A null property name refreshes every binding, including CanStart, CanStop and
            // CurrentFrame.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        public void Hide(object sender, RoutedEventArgs e)
        {
            // Streaming is cancelled before listeners are told the dialog closed. With no blackfin
            // set, Stop does nothing.
            Stop(this, null);
            
            RaiseDialogClosedEvent();
        }

        public void Start(object sender, RoutedEventArgs e)
        {
            VideoImage.Visibility = Visibility.Visible;
            FrameRateFail.Visibility = Visibility.Collapsed;
            RecordingGrid.Visibility = Visibility.Collapsed;

            // RunWorkerAsync throws if the worker is still busy. The Start button is enabled only
            // through CanStart, which requires the worker to be idle.
            m_backgroundFrameGetter.RunWorkerAsync();

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("CanStart"));
                PropertyChanged(this, new PropertyChangedEventArgs("CanStop"));
            }
        }

        public void Stop(object sender, RoutedEventArgs e)
        {
            if (m_vbf == null)
                return;

            // CancelAsync only sets a flag. The worker stops after its current request returns, so
            // IsBusy can still be true when these notifications are read. RunWorkerCompleted
            // raises them again.
            m_backgroundFrameGetter.CancelAsync();

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("CanStart"));
                PropertyChanged(this, new PropertyChangedEventArgs("CanStop"));
            }
        }
        #endregion Main View/Model Methods

        #region Properties/View/Model Methods
        public bool CanStart
        {
            get
            {
                // Is there a VBF at play?
                if (m_vbf == null)
                    return false;
                // Is the hihg speed not recording (these are mutually exclusive)
                if (m_vbf.VideoCapabilities.IsRecording)
                    return false;
                // Are we not already getting jpegs from the camera
                if (m_backgroundFrameGetter.IsBusy)
                    return false;

                return true;
            }
        }

        public bool CanStop
        {
            get
            {
                // Is there a VBF at play?
                if (m_vbf == null)
                    return false;
                // Is the high speed not recording?  This will check whether the jpeg getter is running, because there is
                // a sequence (in the blackfin firmware) that doesn't allow us to Read/Write to the streams while we are generating
                // high-speed camera output
                if (m_vbf.VideoCapabilities.IsRecording)
                    return false;
                // Are we actively getting jpegs?
                if (!m_backgroundFrameGetter.IsBusy)
                    return false;

                return true;
            }
        }
        #endregion Properties/View/Model Methods

        #region PropertyChanged Handler
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Dragging
        private Point m_startDragDialogPoint = new Point();
        private bool m_dragDialogStarted = false;
        private double leftEdge;
        private double rightEdge;
        private double topEdge;
        private double bottomEdge;
        
        private void LayoutRoot_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_startDragDialogPoint = e.GetPosition(LayoutRoot);
            m_dragDialogStarted = true;

            // These are the distances from the grab point to each panel edge. For example,
            // grabbing at (100,15) on the 660x560 panel gives left 100, right 560, top 15 and
            // bottom 545.
            leftEdge = m_startDragDialogPoint.X; // The distance to the left-edge
            rightEdge = this.Width - m_startDragDialogPoint.X; // the distance to the right-edge
            topEdge = m_startDragDialogPoint.Y;  // The distance to the top-edge
            bottomEdge = this.Height - m_startDragDialogPoint.Y;  // The distance to the bottom-edge

            (e.OriginalSource as FrameworkElement).CaptureMouse();
        }

        private void LayoutRoot_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                m_dragDialogStarted = false;
                (e.OriginalSource as FrameworkElement).ReleaseMouseCapture();
            }
        }

        // We should not move this video panel if it will push the notification off the screen
        private TranslateTransform Translate;

        private void LayoutRoot_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (m_dragDialogStarted)
            {
                Point currentPoint = new Point();
                // LayoutRoot sits inside the translated panel, so this point moves with it. The
                // delta is the movement since the last applied offset, not since the drag began.
                currentPoint = e.GetPosition(LayoutRoot);
                UIElement parent = (this.Parent as UIElement);
                Point parentPoint = new Point();
                parentPoint = e.GetPosition(parent);

                Point delta = new Point();
                delta.X = currentPoint.X - m_startDragDialogPoint.X;
                delta.Y = currentPoint.Y - m_startDragDialogPoint.Y;

                // An axis moves only while the pointer stays at least the grab-to-edge distance
                // from both parent edges, which keeps the whole panel inside the parent.
                if (parentPoint.X > leftEdge)
                {
                    System.Windows.Size r = parent.RenderSize;
                    if (r.Width - parentPoint.X > rightEdge)
                    {
                        Translate.X += delta.X;
                        this.RenderTransform = Translate;
                    }
                }
                if (parentPoint.Y > topEdge)
                {
                    if (parent.RenderSize.Height - parentPoint.Y > bottomEdge)
                    {
                        Translate.Y += delta.Y;
                        this.RenderTransform = Translate;
                    }
                }
            }
        }
        #endregion
    }
}
