/*
 * Tests the library's queued background workers. Job, a test-only subclass, adds itself to the
 * shared worker list and writes its name to Ran when it runs, so Ran shows which queued work ran
 * and in what order. The ping tests run NetIPConnectionTest workers through the Ping helper, which
 * blocks on AsyncOperationFinished, and then check the lines in Results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calrito.EDIC.ConfigData;
using Xunit;

namespace Calrito.EDIC.ConfigData.Tests
{
    public class BackgroundWorkTests
    {
        /// <summary>A queued piece of work that notes when it ran.</summary>
        private sealed class Job : CalritoBackgroundWorker<Job>
        {
            /// <summary>
            /// Every Job shares this list and nothing clears it, so the test sees only the names of
            /// its own jobs. It is locked because DoTheWork adds to it on a worker thread.
            /// </summary>
            public static readonly List<string> Ran = new List<string>();
            public readonly ManualResetEvent Finished = new ManualResetEvent(false);
            private readonly string name_;

            public Job(string name)
            {
                name_ = name;
                // Adding to BackgroundWorkerList under LockObj puts each job in the queue in
                // construction order. The test expects the work to run in that order, whatever
                // order RunWorkerAsync is called in.
                lock (LockObj)
                {
                    BackgroundWorkerList.Add(this);
                }
                // Finished lets the test block until the worker reports its end, whether it ran or
                // was cancelled.
                AsyncOperationFinished += (sender, e) => Finished.Set();
            }

            protected override bool DoTheWork()
            {
                // The delay keeps each job running long enough that overlapping runs would change
                // the order in Ran.
                Thread.Sleep(200);
                lock (Ran)
                {
                    Ran.Add(name_);
                }
                return true;
            }
        }

        [Fact]
        public void RunsQueuedWorkOneAtATimeInListOrder()
        {
            // The jobs are queued as first, cancelled, last, and the middle one is cancelled
            // before anything starts.
            Job first = new Job("first"), cancelled = new Job("cancelled"), last = new Job("last");
            cancelled.Cancel();
            // last is started before first, yet Ran holds first and then last, so waiting on last
            // is enough to know both have run.
            last.RunWorkerAsync();
            first.RunWorkerAsync();
            Assert.True(last.Finished.WaitOne(10000));
            Assert.True(first.IsDone && last.IsDone);
            Assert.Equal(new[] { "first", "last" }, Job.Ran);

            // a waiting worker that is cancelled finishes without running
            Job blocking = new Job("blocking"), waiting = new Job("waiting");
            // blocking is never started and stands ahead of waiting in the list, so waiting cannot
            // run yet. Cancelling it must still raise AsyncOperationFinished.
            waiting.RunWorkerAsync();
            waiting.Cancel();
            Assert.True(waiting.Finished.WaitOne(10000));
            // Cancelling blocking afterwards stops it from running later, so Ran still holds only
            // the two earlier names.
            blocking.Cancel();
            Assert.Equal(new[] { "first", "last" }, Job.Ran);
        }

        /// <summary>
        /// The handler is attached before RunWorkerAsync, so a fast finish is not missed; the wait
        /// gives up after 20 seconds.
        /// </summary>
        private static NetIPConnectionTest Ping(NetIPConnectionTest test)
        {
            ManualResetEvent finished = new ManualResetEvent(false);
            test.AsyncOperationFinished += (sender, e) => finished.Set();
            test.RunWorkerAsync();
            Assert.True(finished.WaitOne(20000));
            return test;
        }

        [Fact]
        public void PingsAnAddressAndAHostName()
        {
            // With one ping, index 1 is the reply line, index 3 the packet summary and index 5
            // begins the minimum round-trip time.
            string[] byAddress = Ping(new NetIPConnectionTest(new byte[] { 127, 0, 0, 1 }, 1)).Results.ToArray();
            Assert.Equal("Connection check for 127.0.0.1 started", byAddress[0]);
            Assert.Matches(@"Reply #  1 after +\d+ms$", byAddress[1]);
            Assert.Equal("Packets: Sent = 1,  Received = 1, Lost = 0 <0% loss>,", byAddress[3]);
            Assert.StartsWith("Minimum = ", byAddress[5]);

            // The summary's position is not fixed here, so it is only looked for anywhere in
            // Results.
            string[] byName = Ping(new NetIPConnectionTest("localhost", 2)).Results.ToArray();
            Assert.Equal("Connection check for localhost started", byName[0]);
            Assert.Contains("Packets: Sent = 2,  Received = 2, Lost = 0 <0% loss>,", byName);
        }

        [Fact]
        public void APingTestCanBeCancelledAndCountsOnlyOneTo32Pings()
        {
            // Ping counts outside 1 to 32 are refused in the constructor, for both the address
            // form and the name form.
            Assert.Throws<ArgumentOutOfRangeException>(() => new NetIPConnectionTest(new byte[] { 127, 0, 0, 1 }, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => new NetIPConnectionTest("localhost", 33));

            NetIPConnectionTest test = new NetIPConnectionTest(new byte[] { 127, 0, 0, 1 }, 32);
            test.ProgressChanged += (sender, e) =>
            {
                // Cancelling from the progress handler when it reports 41 stops the series early.
                // The summary then reports two pings sent out of the 32 requested, and the log
                // holds the cancel notice.
                if (41 == e.ProgressPercentage)
                {
                    test.Cancel();
                }
            };
            string[] results = Ping(test).Results.ToArray();
            Assert.Contains("Operation canceled.", results);
            Assert.Contains(results, line => line.StartsWith("Packets: Sent = 2,"));
        }
    }
}
