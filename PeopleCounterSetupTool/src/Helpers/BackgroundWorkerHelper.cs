/*
 * Runs three flash operations on a sensor, each on its own BackgroundWorker: reading selected
 * flash entries, writing entries with an optional read-back, and writing the flash write table.
 * The constructor wires each worker's DoWork and forwards its completion and progress to the
 * matching public event, turning the worker result into a pass flag and passing the percentage
 * through. Callers subscribe to the events and then call one of the Start methods. A run passes
 * when its DoWork leaves a non-null Result, and any failed device call sets it to null.
 */
using System;
using System.ComponentModel;

using PeopleCounterModel;
using DorlaTia.BlackfinCore;

namespace PeopleCounterSetupTool.Helpers
{
    #region Delegate
    internal class BackgroundWorkerHelper
    {
        /// <summary>
        /// Each pass flag is true when the run ended with a non-null result; each percent is the
        /// worker's reported progress.
        /// </summary>
        public delegate void GetFlashTableCompleteDelegate(bool pass);
        public delegate void GetFlashTableProgressDelegate(int percent);
        public delegate void MakePermanentCompleteDelegate(bool pass);
        public delegate void MakePermanentProgressDelegate(int percent);
        public delegate void WriteFlashTableCompleteDelegate(bool pass);
        public delegate void WriteFlashTableProgressDelegate(int percent);
    #endregion

    #region Events
    public event GetFlashTableCompleteDelegate GetFlashTableCompleteEvent;
    public event GetFlashTableProgressDelegate GetFlashTableProgressEvent;
    public event WriteFlashTableCompleteDelegate WriteFlashTableCompleteEvent;
    public event WriteFlashTableProgressDelegate WriteFlashTableProgressEvent;
    public event MakePermanentCompleteDelegate MakePermanentCompleteEvent;
    public event MakePermanentProgressDelegate MakePermanentProgressEvent;
    #endregion

    #region Private Data Member
    private BackgroundWorker m_getFlashSettings = new BackgroundWorker();
    private BackgroundWorker m_setFlashSettings = new BackgroundWorker();
    private BackgroundWorker m_makePermanent = new BackgroundWorker();
    #endregion

    #region Public Methods
    public BackgroundWorkerHelper()
    {
       m_getFlashSettings.DoWork += new DoWorkEventHandler(m_getFlashSettings_DoWork);
       m_setFlashSettings.DoWork += new DoWorkEventHandler(m_setFlashSettings_DoWork);
       m_makePermanent.DoWork += new DoWorkEventHandler(m_makePermanent_DoWork);
       // A pass is any non-null result; a flash read whose DoWork throws reports a failure.
       this.m_getFlashSettings.RunWorkerCompleted += delegate(object s, RunWorkerCompletedEventArgs e) {
           if (GetFlashTableCompleteEvent != null)
           {
               GetFlashTableCompleteEvent(e.Error == null && !(e.Result == null));
           }
       };
       this.m_setFlashSettings.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs e) {
            if (WriteFlashTableCompleteEvent != null)
            {
                // Unlike the read handler, this one checks only the result for the pass flag.
                WriteFlashTableCompleteEvent(!(e.Result == null));
            }
        };
        this.m_makePermanent.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs e) {
            if (MakePermanentCompleteEvent != null)
            {
                MakePermanentCompleteEvent(!(e.Result == null));
            }
        }; 
        this.m_getFlashSettings.ProgressChanged += delegate(object s, ProgressChangedEventArgs e) {
            if (GetFlashTableProgressEvent != null)
            {
                GetFlashTableProgressEvent(e.ProgressPercentage);
            }
        };
        this.m_setFlashSettings.ProgressChanged += delegate(object s, ProgressChangedEventArgs e) {
            if (WriteFlashTableProgressEvent != null)
            {
                WriteFlashTableProgressEvent(e.ProgressPercentage);
            }
        };
        this.m_makePermanent.ProgressChanged += delegate(object s, ProgressChangedEventArgs e) {
            if (MakePermanentProgressEvent != null)
            {
                MakePermanentProgressEvent(e.ProgressPercentage);
            }
        };
    }
    #endregion

    #region Private Methods
    private void m_setFlashSettings_DoWork(object sender, DoWorkEventArgs e)
    {
        // The payload carries the target sensor (VBF), the entries to write (Entries) and optional
        // entries to read back (UEntries); a missing payload or sensor leaves the result null.
        FlashEntriesUpdate entry = e.Argument as FlashEntriesUpdate;
        e.Result = null;
        if (entry != null && entry.VBF != null)
        {
            e.Result = entry.VBF;
            // ReportProgress throws when WorkerReportsProgress is off, so each report is guarded.
            if (m_setFlashSettings.WorkerReportsProgress)
            {
                this.m_setFlashSettings.ReportProgress(50);
            }
            if (!entry.VBF.WriteSetFlashTableEntries(entry.Entries))
            {
                e.Result = null;
            }
            // The read-back runs even after a failed write, and its own failure also clears the
            // result.
            if (entry.UEntries != null)
            {
                if (!entry.VBF.WriteGetFlashTableEntries(entry.UEntries, true))
                {
                    e.Result = null;
                }
            }
            if (m_setFlashSettings.WorkerReportsProgress)
            {
                this.m_setFlashSettings.ReportProgress(100);
            }
        }
    }

    void m_makePermanent_DoWork(object sender, DoWorkEventArgs e)
    {
        VirtualBlackfin vbf = e.Argument as VirtualBlackfin;
        e.Result = null;
        if (vbf != null)
        {
            // The sensor itself becomes the result, so only a successful WriteFlashWriteTable
            // gives a pass.
            e.Result = vbf;
            if (m_makePermanent.WorkerReportsProgress)
            {
                this.m_makePermanent.ReportProgress(50);
            }
            if (!vbf.WriteFlashWriteTable())
            {
                e.Result = null;
            }
        }
        // The final 100 is reported even when the argument was not a VirtualBlackfin.
        if (m_makePermanent.WorkerReportsProgress)
        {
            this.m_makePermanent.ReportProgress(100);
        }
    }

    private void m_getFlashSettings_DoWork(object sender, DoWorkEventArgs e)
    {
        FlashEntriesUpdate entry = e.Argument as FlashEntriesUpdate;
        e.Result = null;
        if (entry != null)
        {
            // Here the result is the whole payload rather than the sensor, and only UEntries is
            // read.
            e.Result = entry;
            if (m_getFlashSettings.WorkerReportsProgress)
            {
                this.m_getFlashSettings.ReportProgress(50);
            }
            if (!entry.VBF.WriteGetFlashTableEntries(entry.UEntries, true))
            {
                e.Result = null;
            }
        }
        if (m_getFlashSettings.WorkerReportsProgress)
        {
            this.m_getFlashSettings.ReportProgress(100);
        }
    }
    #endregion

    #region Functions
    public void StartGetFlashTableWorker(FlashEntriesUpdate entry)
    {
        // Each Start method loops on App.DoEvents until its worker is idle, because RunWorkerAsync
        // throws while a run is in progress. Because each operation has its own worker, a read, a
        // write and a make-permanent can run at the same time.
        while (m_getFlashSettings.IsBusy)
        {
            App.DoEvents();
        }
        m_getFlashSettings.RunWorkerAsync(entry);
    }
    public void StartWriteFlashTableWorker(FlashEntriesUpdate v)
    {
        while (m_setFlashSettings.IsBusy)
        {
            App.DoEvents();
        }
        m_setFlashSettings.RunWorkerAsync(v);
    }
    public void StartMakePermanentWorker(VirtualBlackfin vbf)
    {
        while (m_makePermanent.IsBusy)
        {
            App.DoEvents();
        }
        m_makePermanent.RunWorkerAsync(vbf);
    }
        #endregion
   }
}
