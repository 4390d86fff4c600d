/*
 * Polls every host of the assigned network by ICMP ping on a ten-second timer and reports the
 * results through two events. Each tick counts up in clockTigger. When the count reaches a
 * multiple of the first host's interval times six, the timer is stopped, checkHosts pings the
 * hosts one after another, and the timer is restarted. checkHosts raises the per-host event for
 * every host, then one list event holding only the hosts whose status changed. AlertNetwork may be
 * replaced between scans, and each scan reads it once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Net.NetworkInformation;

namespace EvnoRix
{
    public class HostMonitor
    {
        public delegate void hostDownDelegate(object sender, List<JalterexHost> h);
        public delegate void HostCheckCompleteDeletegate(object sender, JalterexHost h);
        public event hostDownDelegate hostDownEvent;
        public event HostCheckCompleteDeletegate HostCheckCompleteCompleteEvent;

        private const int DEF_INTERVAL_MS = 10000;
        private const int DEF_TIMEOUT_MS = 1000;
        
        private System.Timers.Timer mainClock;

    
        /// <summary>
        /// Starts at -1 so the first tick makes it 0, which is a multiple of any period, and a scan
        /// runs at once; triggerScan resets it the same way to force a scan on the next tick.
        /// </summary>
        private int tickCount = -1;

        private JalterexNetwork _alertNetwork = null;
        public JalterexNetwork AlertNetwork
        {
            get { return _alertNetwork; }
            set { _alertNetwork = value; }
        }

        public HostMonitor()
        {
            mainClock = new System.Timers.Timer(DEF_INTERVAL_MS);

            mainClock.Elapsed += new ElapsedEventHandler(clockTigger);
        }

        public void start()
        {
            mainClock.Enabled = true;
        }

        public void pause()
        {
            mainClock.Enabled = false;
        }

        public void triggerScan()
        {
            tickCount = -1;
        }

        public void checkHosts()
        {
            HostStatus newStatus;
            JalterexNetwork alertNetwork=AlertNetwork;

            if (alertNetwork == null)
                return;

            List<JalterexHost> changedHosts = new List<JalterexHost>();

            foreach (JalterexHost h in alertNetwork.hostList)
            {
                bool isResponding =pingHost(h.address);

                if (!isResponding)
                {
                    newStatus = HostStatus.DOWN;
                }
                else
                {
                    newStatus = HostStatus.OK;
                }
                

                // Only OK or DOWN is assigned here, so a host at NOINFO or any other status counts
                // as changed, and the first scan reports every host.
                if (newStatus != h.status)
                {
                    h.status = newStatus; 
                    changedHosts.Add(h);
                }

                HostCheckCompleteCompleteEvent?.Invoke(this, h);
            }

            if (changedHosts.Count() != 0)
            {
                // Despite the event name, the list also holds hosts that came back to OK.
                hostDownEvent?.Invoke(this, changedHosts);
            }
        }

        public bool pingHost(string address)
        {
            bool isResponding=false;
            using Ping p = new Ping();
            // An exception, such as an address that cannot be resolved, ends the loop and returns
            // false unless an earlier ping had already succeeded.
            try
            {
                // All four pings are sent even after a success, each waiting up to one second; any
                // single success marks the host as responding.
                for (int i = 0; i < 4; i++)
                {
                    PingReply reply = p.Send(address, DEF_TIMEOUT_MS);

                    if (reply.Status == IPStatus.Success)
                    {
                        isResponding = true;
                    }
                }
            }
            catch
            {
            }

            return isResponding;
        }

        public void clockTigger(object source, ElapsedEventArgs e)
        {
            const int INFO_INTERVAL = 6;

            tickCount++;

            JalterexNetwork alertNetwork = AlertNetwork;

            if (alertNetwork == null)
                return;

            if (alertNetwork.hostList == null)
                return;

            if (alertNetwork.hostList.Count == 0)
                return;

            JalterexHost firstHost=alertNetwork.hostList[0];

            // A zero interval would make the modulo below divide by zero.
            if (firstHost.interval == 0)
                return;

            // Only the first host's interval sets the period for the whole list: interval 1 gives
            // 6 ticks, which is one scan a minute.
            if (tickCount % (firstHost.interval * INFO_INTERVAL) == 0)
            {
                // Stopping the timer keeps later ticks from starting a second scan while pings
                // run; finally restarts it even if an event handler throws.
                pause();
                try
                {
                    checkHosts();
                }
                finally
                {
                    start();
                }
            }
        }
    }
}
