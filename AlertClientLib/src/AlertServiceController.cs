using System;
using System.ServiceProcess;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace AlertClientLib
{
    /// <summary>
    /// Binds to one fixed service name and adds a blocking restart plus background restart and stop
    /// that report completion through events.
    /// </summary>
    public class AlertServiceController : ServiceController
    {
        /// <summary>
        /// Limit for each WaitForStatus call; if the service misses the target status in time,
        /// WaitForStatus throws.
        /// </summary>
        const        int DefaultTimeout_sec  = 15;

        public delegate void RestartCompleteDelegate(object sender, RunWorkerCompletedEventArgs e);
        public delegate void StopCompleteDelegate(object sender, RunWorkerCompletedEventArgs e);
        public event RestartCompleteDelegate RestartCompleteEvent;
        public event StopCompleteDelegate StopCompleteEvent;

        public AlertServiceController() : base("RalvirenAlertService") { }

        /// <summary>
        /// Restart service. This method blocks until the service is running again.
        /// </summary>
        public void Restart() 
        {
            // Refresh reloads Status from the service manager, so the check below does not use a
            // stale cached value.
            Refresh();
            // Only a running service is stopped first; in any other state the method goes straight
            // to Start.
            if (Status == ServiceControllerStatus.Running)
            {
                Stop();
                WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(DefaultTimeout_sec)); 

            }
            Start();
            // Both waits together let Restart block for up to 30 seconds (15 to stop, 15 to
            // start).
            WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(DefaultTimeout_sec));
        }


        public void RestartAsync() 
        {
            // A new worker is made on each call, so overlapping calls run on separate threads.
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork              += new DoWorkEventHandler(bgw_DoWork);
            bgw.RunWorkerCompleted  += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            bgw.RunWorkerAsync();
        }

        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // If Restart throws, for example on a wait timeout, BackgroundWorker catches the
            // exception and passes it as e.Error to the completion handler.
            Restart();
        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Copying the event to a local first stops a concurrent unsubscribe from nulling it
            // between the check and the call.
            RestartCompleteDelegate handler = RestartCompleteEvent;
            if (handler != null)
                handler(this, e);
        }


        public void StopAsync() 
        {
            BackgroundWorker bgw = new BackgroundWorker();
            bgw.DoWork              += new DoWorkEventHandler(StopAsync_Worker_DoWork);
            bgw.RunWorkerCompleted  += new RunWorkerCompletedEventHandler(StopAsync_Worker_RunWorkerCompleted);
            bgw.RunWorkerAsync();
        }

        /// <summary>
        /// Repeats the stop half of Restart without Start, and leaves a service that is not running
        /// as it is.
        /// </summary>
        private void StopAsync_Worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            Refresh();
            if (Status == ServiceControllerStatus.Running)
            {
                Stop();
                WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(DefaultTimeout_sec));
            }
        }

        private void StopAsync_Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Subscribers get the worker's completion args and must check e.Error to detect a
            // failed stop.
            StopCompleteDelegate handler = StopCompleteEvent;
            if (handler != null)
                handler(this, e);
        }
    }
}
