#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;

#endregion

namespace Calrito.EDIC.ConfigData
{
    /// <summary>
    /// Queues workers so that only one at a time runs its DoTheWork; the others poll until every
    /// earlier entry in BackgroundWorkerList is done, cancelled or absent.
    /// </summary>
    public class CalritoBackgroundWorker<T> : BackgroundWorker
    {
        #region public properties

        /// <summary>
        /// the instance of the Worker itself
        /// </summary>
        public readonly uint Instance;

        /// <summary>
        /// Check if Background Worker is Cancel ( => no need to start! )
        /// </summary>
        public bool IsCanceled
        {
            get
            {
                // The flag is written by Cancel and by the worker thread, so reads take the shared
                // static lock.
                lock (LockObj)
                {
                    return canceled_;
                }
            }
        }

        /// <summary>
        /// Check if Background Worker is done ( => no need to start! )
        /// </summary>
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

        #region public events

        /// <summary>
        /// Trigger an event delegate when a DoWork is finished
        /// </summary>
        public event EventHandler AsyncOperationFinished;

        #endregion

        #endregion

        #region public method
        #region constructor / destructor
        /// <summary>
        /// Constructor
        /// </summary>
        public CalritoBackgroundWorker()
        {
            // increment the local instance count
            lock (CalritoBackgroundWorker<T>.LockObj)
            {
                instanceCount_++;
                // Instance is unique per closed generic type and is never reused, even after
                // Dispose lowers instanceCount_, so CheckForStart can tell workers apart by it.
                Instance = instanceMax_++;
                // The list is created once and shared by every worker of this T; callers must add
                // workers to it in the order they should run, or CheckForStart never returns true.
                if (null == BackgroundWorkerList)
                {
                    BackgroundWorkerList = new List<T>();
                }
            }

            // add here the required Worker
            DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(bw_ProgressChanged);
            // bw_Done runs on RunWorkerCompleted, which sets done_ even when the work was
            // cancelled or failed.
            RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_Done);

            // we are always cancel able
            WorkerSupportsCancellation = true;
            // Required, since bw_DoWork calls ReportProgress unconditionally and it throws when
            // this is false.
            WorkerReportsProgress = true;
        }


        /// <summary>
        /// Destructor
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the live count drops here; the worker stays in BackgroundWorkerList until the
            // caller removes it.
            lock (LockObj)
            {
                instanceCount_--;
            }
            // dispose the mother
            base.Dispose(disposing);
        }


        #endregion

        /// <summary>
        /// Cancel the BW / similar to the CancelAsync but with a flag
        /// which could be freely used by the code as the status
        /// </summary>
        public virtual void Cancel()
        {
            // canceled_ is set before CancelAsync so that the polling loop and other workers'
            // CheckForStart see the cancel at once.
            lock (LockObj)
            {
                // set the flag that we cancelled
                canceled_ = true;
            }
            //
            // Cancel the Async BW!
            //
            CancelAsync();
        }


        /// <summary>
        /// DoWork
        /// virtual method that shall be overwritten with the
        /// actual function that shall run in the BackgroundWorker Thread
        /// </summary>
        /// <returns>if no derived code is used the method will always return true!</returns>
        protected virtual bool DoTheWork()
        {
            // demo code for overwrite
            // no real value here just waiting 5 sec and reporting progress
            for (int i = 0; i < 5; i++)
            {
                // Reports 40, 50, 60, 70, 80, above the 10 to 30 band used while waiting for a
                // turn.
                ReportProgress(40 + (i * 10));
                System.Threading.Thread.Sleep(1000);
            }

            return true;
        }

        /// <summary>
        /// overwrite methode for BW_OperationFinished
        /// The event that will be triggered after Async Operations are done
        /// </summary>
        protected virtual void OnOperationFinished(object sender, EventArgs e)
        {
            EventHandler handler = AsyncOperationFinished;
            if (null != handler)
                handler(this, new EventArgs());
        }

        /// <summary>
        /// OperationFinished
        /// The function that will be called after the Async Operations are done
        /// internal funtion to switch flag and call up to customer provided finish function
        /// </summary>
        protected virtual void bw_Done(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (LockObj)
            {
                done_ = true;
            }

            // call customer provided finish function
            OnOperationFinished(sender, new EventArgs());
        }

        /// <summary>
        /// doWork
        /// </summary>
        protected virtual void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            //
            // start processing
            //

            // report initially some progress
            int progress = 10;
            do
            {
                // While queued, progress cycles 10, 11, ... 30 and then back to 10, to show the
                // worker is still waiting.
                ReportProgress(progress++);
                if (progress > 30)
                {
                    progress = 10;
                }
                // Checked after each progress report, so a worker whose turn has come still
                // reports once before starting.
                if (CheckForStart())
                {
                    try
                    {
                        // The return value is ignored; done_ is set whether DoTheWork returns true
                        // or false.
                        DoTheWork();
                        lock (LockObj)
                        {
                            this.done_ = true;
                        }
                    }

                    // catch error conditions here
                    catch (BackgroundOperationException)
                    {
                    }
                    // Leaves after one run even if a BackgroundOperationException was swallowed,
                    // in which case done_ stays false until bw_Done.
                    break;
                }
                // Poll interval while another worker holds the queue.
                System.Threading.Thread.Sleep(99);
            }
            while (this.IsCanceled == false && this.IsDone == false);
            // Sent on every exit, including cancel while still waiting.
            ReportProgress(100);
        }

        /// <summary>
        /// helper function for the background Worker
        /// </summary>
        protected virtual bool CheckForStart()
        {
            // Walks the list in order: the first entry that is busy, or neither done nor
            // cancelled, blocks all entries after it.
            lock (LockObj)
            {
                // walk through the queue and find the Background Workers!
                foreach (T s in BackgroundWorkerList)
                {
                    if (s != null)
                    {
                        // try to cast the object to the Background Worker
                        CalritoBackgroundWorker<T> bw = s as CalritoBackgroundWorker<T>;

                        if (bw != null)
                        {
                            if (bw.Instance == this.Instance)
                            {
                                // Reached only when every earlier worker is done, cancelled or not
                                // a worker at all, so this one may start.
                                return true;
                            }
                            // go out of the loop if any other device thread is active!
                            else if (bw.IsBusy == true)
                            {
                                // Another worker is running, so this one keeps waiting.
                                break;
                            }
                            //
                            // skip the slot if the BW is cancelled or done,
                            // otherwise another worker is queued before this one
                            //
                            else if (bw.IsCanceled == false && bw.IsDone == false)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Also returned when this worker is not in the list at all, which leaves it polling
            // until cancelled.
            return false;
        }


        /// <summary>
        /// helper function for the background Worker
        /// </summary>
        protected virtual void PresentBackgroundWorkerListContent()
        {
            // walk through the queue and find the Background Workers!
            foreach (T obj in BackgroundWorkerList)
            {
                if (obj != null)
                {
                    // try to cast the object to the Background Worker
                    CalritoBackgroundWorker<T> bw = obj as CalritoBackgroundWorker<T>;
                }
            }
        }


        /// <summary>
        /// overwrite methode for BW_ProgressChanged
        /// </summary>
        protected virtual void bw_ProgressChanged(object sender, ProgressChangedEventArgs e) { }
        #endregion

        #region protected data
        /// <summary>
        /// class global static counters for the instantiated BW
        /// </summary>
        protected static uint instanceCount_ = 0;
        protected static uint instanceMax_ = 0;

        /// <summary>
        /// Background Worker State
        /// </summary>
        protected bool canceled_ = false;
        protected bool done_ = false;
        #endregion

        #region public static data

        /// <summary>
        /// Static per closed generic type, so workers with different T do not queue against each
        /// other.
        /// </summary>
        public static List<T> BackgroundWorkerList;

        /// <summary>
        /// lock object for shared access
        /// </summary>
        public static Object LockObj = new Object();
        #endregion
    }
}
