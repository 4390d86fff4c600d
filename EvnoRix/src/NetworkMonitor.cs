/*
 * Ties the server client to a HostMonitor. Start builds both, loads the host list once, then
 * refreshes it on a five-minute timer while the monitor pings. Status changes found by the monitor
 * are posted back to the server, and per-host results are relayed through this class's own event.
 * Each refresh pauses the monitor, swaps in the new network and restarts it, while a scan that is
 * already running keeps the list it started with.
 */
using System;
using System.Collections.Generic;
using System.Timers;

namespace EvnoRix
{
    public class NetworkMonitor
    {
        public delegate void GetHostsCompleteDelegate(object sender, JalterexNetwork n);
        public delegate void HostCheckCompleteDeletegate(object sender, JalterexHost h);
        public event GetHostsCompleteDelegate GetHostsCompleteEvent;
        public event HostCheckCompleteDeletegate HostCheckCompleteCompleteEvent;

        private string _username;
        private string _password;
        private int _networkID;
        private string _serverUrl;

        private JalterexNetwork _network;
        private JalterexServer _server;
        private HostMonitor _monitor;

        /// <summary>
        /// 300000 ms is five minutes. The value is read only in Start, so a change takes effect at
        /// the next Start.
        /// </summary>
        private int sync_hosts_ms = 300000;
        public int SyncHostsInterval_ms 
        {
            get { return sync_hosts_ms; }
            set { sync_hosts_ms = value; }
        }
        

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        public int NetworkID
        {
            get { return _networkID; }
            set { _networkID = value; }
        }
        public string ServerUrl
        {
            get { return _serverUrl; }
            set { _serverUrl = value; }
        }

        private System.Timers.Timer _hostUpdateTimer;

        public void Start()
        {
            // Password is passed on unchanged as the server's PasswordSHA1.
            if(Username==null || Password==null || NetworkID==0 || ServerUrl==null)
                throw new System.InvalidOperationException("Username, Password, NetworkID or ServerUrl not set correctly");

            _server = new JalterexServer(Username, Password, ServerUrl);
            _server.NetworkID = NetworkID;
            
            _hostUpdateTimer = new System.Timers.Timer(sync_hosts_ms);
            _hostUpdateTimer.Elapsed += new ElapsedEventHandler(hostUpdateTimer_Tick);

            _monitor = new HostMonitor();
            // _network is still null on a first Start; GetHosts below assigns the fetched network.
            _monitor.AlertNetwork = _network;
            _monitor.hostDownEvent += new HostMonitor.hostDownDelegate(StatusChange);
            _monitor.HostCheckCompleteCompleteEvent += new HostMonitor.HostCheckCompleteDeletegate(_monitor_HostCheckCompleteCompleteEvent);

            // Runs synchronously, so a failed first fetch throws out of Start before either timer
            // is enabled.
            GetHosts();
            _hostUpdateTimer.Enabled = true;
            _monitor.start();

            
        }

        

        public void Stop()
        {
            _hostUpdateTimer.Enabled = false;
            _monitor.pause();
        }

        /// <summary>
        /// Runs on the monitor's timer thread inside checkHosts, so an exception from the post
        /// propagates into that scan.
        /// </summary>
        public void StatusChange(object sender, List<JalterexHost> hosts)
        {
            _server.statusChange(hosts);
        }

        private void hostUpdateTimer_Tick(object sender, EventArgs e)
        {
            GetHosts();
        }



        /// <summary>
        /// Also runs on the refresh timer's thread each period.
        /// </summary>
        public void GetHosts()
        {
            _monitor.pause();
            _network = _server.getHosts();

            // A host that has never been checked makes the monitor scan on its next tick instead
            // of waiting a full period.
            if (_network.hasNew()) 
            {
                _monitor.triggerScan();
            }
            
            // The fetched objects replace the old ones, so statuses found by earlier pings give
            // way to the server's copies.
            _monitor.AlertNetwork = _network;
            _monitor.start();

            GetHostsCompleteEvent?.Invoke(this, _network);

        }

        void _monitor_HostCheckCompleteCompleteEvent(object sender, JalterexHost h)
        {
            HostCheckCompleteCompleteEvent?.Invoke(this, h);
        }
        
    }

}
