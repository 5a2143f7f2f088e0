/*
 * Compares the units of the current counting group with a saved file and reports the outcome to
 * the view. StartCompare launches a CompareHelper pre-check in the background, and its completion
 * and progress are forwarded through PreCheckCompleteEvent and PreCheckProgressEvent. Compare then
 * runs the file comparison synchronously, stores the result in CompareResult and shows a message
 * for each kind of failure.
 */
using System;
using PeopleCounterModel;
using PeopleCounterSetupTool.Helpers;
using DorlaTia.BlackfinCore;
using static Helpers.FileOperations;


namespace PeopleCounterSetupTool.ViewModels
{
    public class CompareViewModel : PeopleCounterViewModelBase
    {
        public FileCompareCountingGroupWideResult CompareResult { get; set; }

        public delegate void PreCheckCompleteDelegate(bool pass);
        public event PreCheckCompleteDelegate PreCheckCompleteEvent;

        public delegate void PreCheckProgressDelegate(int percent);
        public event PreCheckProgressDelegate PreCheckProgressEvent;

        private CompareHelper m_compareHelper = new CompareHelper();

        internal CompareViewModel(PeopleCounterModelMain model, DisplayDialogHandler handler)
            : base(model, handler)
        {
            m_compareHelper.AddCompleteHandler(CompareHelper.CompareHelperType.PRE_CHECK, PreCheckComplete);
            m_compareHelper.AddProgressHandler(CompareHelper.CompareHelperType.PRE_CHECK, PreCheckProgress);
        }

        private void PreCheckComplete(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if(PreCheckCompleteEvent != null)
            {
                // The pre-check passes only with no error, no cancellation and a non-null result.
                // The && short-circuits, so Result is never read after an error or a cancel, when
                // reading it would throw.
                PreCheckCompleteEvent(e.Error == null && !e.Cancelled && e.Result != null);
            }
        }

        private void PreCheckProgress(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            if(PreCheckProgressEvent != null)
            {
                PreCheckProgressEvent(e.ProgressPercentage);
            }
        }

        public void StartCompare()
        {
            // Throws before starting, because the pre-check needs the model's current group.
            if (Model == null)
                throw new Exception("CompareViewModel model null");

            m_compareHelper.StartPreCheck(Model.CurrentVirtualBlackfinGroup);
        }

        /// <summary>
        /// Returns true only when the comparison ends with none of the four failure results. A user
        /// cancel returns false silently, and the other three failures show a message.
        /// CompareResult is assigned before these checks, so after a failure it still holds that
        /// result, but no change is announced. Any exception, including one from a null Model,
        /// becomes a READ_FAILED message.
        /// </summary>
        public bool Compare()
        {

            try
            {
                CompareResult = Model.FileOps.CompareUnitsToFile(Model.CurrentVirtualBlackfinGroup);

                if (CompareResult.Result == FileCompareCountingGroupWideResult.GeneralResult.USER_CANCEL)
                {
                    return false;
                }
                else if (CompareResult.Result == FileCompareCountingGroupWideResult.GeneralResult.FIRMWARE_MISMATCH)
                {
                    ShowMessageBox("File created using newer firmware. Comparison cannot be completed.");
                    return false;
                }
                else if (CompareResult.Result == FileCompareCountingGroupWideResult.GeneralResult.FAIL_UNIT_MIS_MATCH)
                {
                    ShowMessageBox(Translations.Resources.Translations.COMPARE_MISMATCH_FAIL);
                    return false;
                }
                else if (CompareResult.Result == FileCompareCountingGroupWideResult.GeneralResult.FAIL_FILE_LOAD)
                {
                    ShowMessageBox(Translations.Resources.Translations.COMPARE_FILE_LOAD_FAIL);
                    return false;
                }                                   
                NotifyPropertyChanged("CompareResult");
            }
            catch (Exception e)
            {
                ShowMessageBox(Translations.Resources.Translations.READ_FAILED + " " + e.Message);
                return false;
            }

            return true;
        }
    }
}
