/*
 * Pings an IP address or host name a set number of times on a background worker and writes
 * ping-style output into the Results queue. Each constructor checks the ping count and adds the
 * test to BackgroundWorkerList under LockObj. DoTheWork then sends the pings, queues one line per
 * reply, and ends with loss and round-trip statistics. Cancel queues a message and makes the loop
 * stop before the next ping.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Calrito.EDIC.ConfigData
{
    public class NetIPConnectionTest : CalritoBackgroundWorker<NetIPConnectionTest>
    {
        #region class member variables
        protected IPAddress ip_;
        protected uint pingCount_ = 4;
        protected string hostName_ = "";
        /// <summary>
        /// Filled on the worker thread; readers can take lines from it while the test is running.
        /// </summary>
        public Queue<string> Results = new Queue<string>();
        #endregion class member variables

        #region constructors
        public NetIPConnectionTest(Byte[] IPAddress, uint NumberOfPings = 4) : base()
        {
            // The IPAddress constructor throws for arrays that are not 4 or 16 bytes long, and
            // this happens before the ping count is checked.
            ip_ = new IPAddress(IPAddress);
            // Accepts 1 to 32 pings; the test joins the list only after this check passes.
            if ((0 >= NumberOfPings) || (32 < NumberOfPings))
            {
                throw new ArgumentOutOfRangeException("Only Ping counts from 1 to 32 accepted");
            }
            pingCount_ = NumberOfPings;
            lock (LockObj)
            {
                BackgroundWorkerList.Add(this);
            }
        }
        public NetIPConnectionTest(string HostName, uint NumberOfPings = 4) : base()
        {
            // ip_ stays null here; DoTheWork resolves the name again before each ping.
            hostName_ = HostName;
            if ((0 >= NumberOfPings) || (32 < NumberOfPings))
            {
                throw new ArgumentOutOfRangeException("Only Ping counts from 1 to 32 accepted");
            }
            pingCount_ = NumberOfPings;
            lock (LockObj)
            {
                BackgroundWorkerList.Add(this);
            }
        }
        #endregion constructors

        #region base overrides
        /// <summary>
        /// The message is queued before the base cancel. A ping already in progress still
        /// completes, and the loop stops at its next check of canceled_.
        /// </summary>
        public override void Cancel()
        {
            Results.Enqueue("Operation canceled.");
            base.Cancel();
        }

        protected override bool DoTheWork()
        {

            // Uses a TTL of 128 with fragmentation disabled, and a 32-byte buffer of zeros.
            PingOptions opt = new PingOptions(128, true);
            Ping pingSender = new Ping();
            byte[] buffer = new byte[32];
            int successCount = 0;
            List<long> successTimes = new List<long>();

            Results.Enqueue(string.Format("Connection check for {0} started", ip_ != null ? ip_.ToString() : hostName_));
            ReportProgress(39);
            int sentCount = 0;
            for (; sentCount < pingCount_; sentCount++)
            {
                if (canceled_) break;
                DateTime start = DateTime.Now;
                // Each ping takes at least one second: after a quick reply, the loop sleeps for
                // the rest of that second. The ping timeout is also 1000 ms.
                var min1second = Environment.TickCount + 1000;
                ReportProgress(40 + (sentCount > 39 ? sentCount % 40 : sentCount));
                PingReply result = null;
                try
                {
                    if (!string.IsNullOrEmpty(hostName_))
                    {
                        try
                        {
                            IPHostEntry ipEntry = Dns.GetHostEntry(hostName_);
                            // The first resolved address is used. A DNS failure ends the test with
                            // false, and no statistics are written.
                            ip_ = ipEntry.AddressList[0];
                        }
                        catch (SocketException se)
                        {
                            Results.Enqueue(string.Format("DNS Error: {0}", se.Message));
                            pingSender.Dispose();
                            return false;
                        }
                    }
                    result = pingSender.Send(ip_, 1000, buffer, opt);
                }
                catch (Exception e)
                {
                    Results.Enqueue("Error while sending ping");
                    Results.Enqueue(e.Message);
                    ReportProgress(80);
                    pingSender.Dispose();
                    // Any other error while sending also ends the test with false, and no
                    // statistics are written.
                    return false;
                }
                if (null != result)
                {
                    switch (result.Status)
                    {
                        case IPStatus.Success:
                            Results.Enqueue(string.Format("{0:HH':'mm':'ss'.'fff} - Reply #{1,3} after {2,4}ms", start, sentCount + 1, result.RoundtripTime));
                            successCount++;
                            successTimes.Add(result.RoundtripTime);
                            break;
                        case IPStatus.TimedOut:
                            Results.Enqueue(string.Format("{0:HH':'mm':'ss'.'fff} - Request timed out.", start));
                            break;
                        default:
                            Results.Enqueue(string.Format("{0:HH':'mm':'ss'.'fff} - Ping failed {1}", start, result.Status.ToString()));
                            break;
                    }
                }
                else
                {
                    Results.Enqueue(string.Format("{0:HH':'mm':'ss'.'fff} - Ping failed for an unknown reason", start));
                }
                if (Environment.TickCount < min1second)
                {
                    Thread.Sleep(min1second - Environment.TickCount);
                }
            }
            // GlobalTime stays -1 when no reply arrived; the first reply resets it to 0 before
            // adding, so it ends up as the sum of all round-trip times.
            long GlobalTime = -1, minTime = 0, maxTime = 0;
            for (int i = 0; i < successTimes.Count; i++)
            {
                if (0 == i)
                {
                    minTime = successTimes[i];
                    maxTime = successTimes[i];
                    GlobalTime = 0;
                }
                else
                {
                    if (maxTime < successTimes[i]) maxTime = successTimes[i];
                    if (minTime > successTimes[i]) minTime = successTimes[i];
                }
                GlobalTime += successTimes[i];
            }
            Results.Enqueue(string.Format("Ping statistics for {0}:", ip_ != null ? ip_.ToString() : hostName_));
            // Loss uses integer division: 4 sent and 3 received gives 25%, and 3 sent and 1
            // received gives 66%. A cancel before the first ping leaves 0 sent and 0%.
            Results.Enqueue(string.Format("Packets: Sent = {0},  Received = {1}, Lost = {2} <{3}% loss>,", sentCount, successCount, (sentCount - successCount), (0 < sentCount) ? (sentCount - successCount) * 100 / sentCount : 0));
            Results.Enqueue("Approximate round trip times in milli-seconds:");
            if (GlobalTime != -1)
            {
                // The average is truncated as well: replies of 10, 11 and 12 ms give 33 / 3 = 11
                // ms.
                Results.Enqueue(string.Format("Minimum = {0}ms, Maximum = {1}ms, Average = {2}ms", minTime, maxTime, GlobalTime / successCount));
            }
            else
            {
                Results.Enqueue("- No replies for calculation -");
            }
            ReportProgress(80);
            pingSender.Dispose();
            return true;
        }
        
        #endregion base overrides
    }
}
