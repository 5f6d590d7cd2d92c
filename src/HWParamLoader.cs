/*
 * Loads a device's hardware parameters on a BackgroundWorker thread, and makes loaders that share
 * one list run one at a time. Each loader polls the shared BackgroundWorkerList in bw_DoWork until
 * every entry ahead of it is free, then calls HandleParameterLoading. Its boolean result travels
 * through e.Result to bw_Done, which raises HardwareParametersLoaded only after a successful load.
 * The static LockObj guards the flags, the static counters and the list scan.
 */
using System;
using System.Collections.Generic;
using static Calrito.EDIC.ConfigIF.edicconf7;
using System.ComponentModel;

namespace Calrito.EDIC.ConfigData
{
    public class HWParamLoader : BackgroundWorker
    {
        #region static members
        /// <summary>
        /// Counts loaders created and not yet disposed; Dispose lowers it again.
        /// </summary>
        static protected uint instanceCount_ = 0;
        /// <summary>
        /// Source of the Instance numbers; it only grows, so loaders get distinct numbers in
        /// creation order.
        /// </summary>
        static protected uint instanceMax_ = 0;
        static public object LockObj = new Object();
        #endregion static members

        #region class member variables
        public readonly uint Instance;
        protected bool canceled_ = false;
        protected bool done_ = false;
        protected EDIC edic_;

        public EDIC Edic { get { return edic_; } }
        public bool IsCanceled
        {
            get
            {
                lock (LockObj)
                {
                    return canceled_;
                }
            }
        }
        public bool IsDone
        {
            get
            {
                lock (LockObj)
                {
                    return done_;
                }
            }
        }
        #endregion class member variables

        #region external reference
        /// <summary>
        /// Must be assigned before the worker runs; bw_DoWork walks it under LockObj and treats the
        /// list order as the queue order.
        /// </summary>
        public List<HWParamLoader> BackgroundWorkerList;
        #endregion external reference

        #region events
        public event EventHandler HardwareParametersLoaded;
        #endregion events

        #region constructors and destructors
        private HWParamLoader() { }

        public HWParamLoader(EDIC Edic)
        {
            lock (LockObj)
            {
                instanceCount_++;
                // The first loader gets 0 and the next gets 1, even if earlier loaders were
                // disposed in between.
                Instance = instanceMax_++;
            }

            edic_ = Edic;

            DoWork += new DoWorkEventHandler(bw_DoWork);
            ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_Done);
            // BackgroundWorker only allows CancelAsync and ReportProgress when these flags are
            // set.
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
        }

        ~HWParamLoader()
        {
            lock (LockObj)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            lock (LockObj)
            {
                instanceCount_--;
            }
            base.Dispose(disposing);
        }
        #endregion constructors and destructors

        #region public functions
        /// <summary>
        /// canceled_ is set before CancelAsync so that the polling loop in bw_DoWork, and loaders
        /// queued behind this one, see the cancel on their next check.
        /// </summary>
        public void Cancel()
        {
            lock (LockObj)
            {
                canceled_ = true;
            }
            CancelAsync();
        }
        #endregion public functions

        #region internal helper functions
        /// <summary>
        /// Runs on the worker thread once this loader's turn has come; progress 60 and 80 mark the
        /// points before and after the device read. Parameter types not handled by the switch leave
        /// retVal null and the result false. Setting done_ here ends the polling loop.
        /// </summary>
        protected bool HandleParameterLoading()
        {
            HardwareParameter retVal = null;
            ReportProgress(60);

            switch (edic_.HardwareParameterType)
            {
                case HardwareParType.TypeUSBBluetooth:
                    retVal = edic_.ReloadHWParams();
                    break;
                case HardwareParType.TypeUSBLAN: // for future use
                    retVal = edic_.ReloadHWParams();
                    break;
                case HardwareParType.Type_NONE: // default case
                    break;
            }

            ReportProgress(80);

            lock (LockObj)
            {
                done_ = true;
            }

            // If the hardware parameter type is Type_NONE, retVal stays null: nothing was loaded.
            return null != retVal && retVal.Status.Equals(Status.OK);
        }

        protected void OnHardwareParametersLoaded(object sender, EventArgs e)
        {
            // Copying the delegate first means that a handler removed on another thread between
            // the null check and the call does not lead to a call on null.
            EventHandler handler = HardwareParametersLoaded;
            if (handler != null)
                handler(this, new EventArgs());
        }
        #endregion internal helper functions

        #region eventhandler
        /// <summary>
        /// done_ is also set on error or cancel, which releases loaders later in the list; they
        /// wait while an earlier loader is neither cancelled nor done. Error and Cancelled are
        /// tested before Result because reading Result throws when either is set.
        /// </summary>
        protected void bw_Done(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (LockObj)
            {
                done_ = true;
            }
            // Raised only when the parameters were loaded, not on cancel or error.
            if (null == e.Error && !e.Cancelled && true.Equals(e.Result))
            {
                OnHardwareParametersLoaded(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Each pass scans the list in order. Reaching this loader's own entry means it may run. An
        /// earlier entry that is busy, or neither cancelled nor done, ends the scan, and the loader
        /// sleeps about 99 ms before trying again. A cancel before its turn leaves e.Result unset,
        /// so no event follows.
        /// </summary>
        protected void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            bool mine = false;
            int progress = 10;

            do
            {
                ReportProgress(progress++);
                // While waiting, progress cycles from 10 to 30: after 30 is reported, progress
                // becomes 31 and is reset to 10.
                if (progress > 30) progress = 10;

                lock (LockObj)
                {
                    foreach (HWParamLoader HWLoader in BackgroundWorkerList)
                    {
                        if (HWLoader.Instance == this.Instance)
                        {
                            mine = true;
                            break;
                        }

                        if (true == HWLoader.IsBusy) break;
                        if ((false == HWLoader.IsCanceled) && (false == HWLoader.IsDone)) break;
                    }
                }
                if (mine)
                {
                    mine = false;
                    try
                    {
                        // If ErrorGettingHardwareParametersException is thrown, e.Result stays
                        // null and bw_Done raises no event.
                        e.Result = HandleParameterLoading();
                    }
                    catch (ErrorGettingHardwareParametersException) { } // don't care
                    break;
                }

                System.Threading.Thread.Sleep(99);
            } while (false == (IsCanceled || IsDone));
            ReportProgress(100);
        }

        private void PresentBackgroundWorkerListContent()
        {
            foreach (HWParamLoader HWLoader in BackgroundWorkerList)
            {
            }
        }

        protected void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }
        #endregion eventhandler
    }
}
