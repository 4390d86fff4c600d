// Stand-in for Windows' service control manager, used on machines other than Windows, where the
// System.ServiceProcess.ServiceController package only throws PlatformNotSupportedException.
// It holds only what AlertServiceController calls. Services live in this process, by name, and
// each starts Stopped; Start and Stop change the state at once.
using System.Collections.Generic;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped, Running }

    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController
    {
        private static readonly Dictionary<string, ServiceControllerStatus> services = new Dictionary<string, ServiceControllerStatus>();

        private readonly string serviceName;
        private ServiceControllerStatus status;

        public ServiceController(string name)
        {
            serviceName = name;
            Refresh();
        }

        /// <summary>
        /// What the last Refresh read.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get { return status; }
        }

        public void Refresh()
        {
            lock (services)
                status = Current();
        }

        /// <summary>
        /// The service's state now; the caller holds the lock.
        /// </summary>
        private ServiceControllerStatus Current()
        {
            ServiceControllerStatus current;
            return services.TryGetValue(serviceName, out current) ? current : ServiceControllerStatus.Stopped;
        }

        public void Start()
        {
            Change(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running);
        }

        public void Stop()
        {
            Change(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);
        }

        private void Change(ServiceControllerStatus from, ServiceControllerStatus to)
        {
            lock (services)
            {
                ServiceControllerStatus current = Current();
                if (current != from)
                    throw new InvalidOperationException(string.Format("Service {0} is {1}, not {2}.", serviceName, current, from));
                services[serviceName] = to;
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            Refresh();
            while (status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException(string.Format("Service {0} did not reach {1} in time.", serviceName, desiredStatus));
                Thread.Sleep(100);
                Refresh();
            }
        }
    }
}
