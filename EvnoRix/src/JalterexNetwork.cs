/*
 * Data model for a monitored network and its hosts, filled from the server's JSON by JsonConvert
 * and read by the monitors; HostStatus lists the states a host can carry.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web;
namespace EvnoRix 
{
	public class JalterexNetwork
	{
		//Member variables
		public string name = "";
		public int nid;
		public List<JalterexHost> hostList = new List<JalterexHost>();
                
        /// <summary>
        /// True when any host is still at NOINFO, meaning it has never been checked; NetworkMonitor
        /// uses this to force an immediate scan. A null list yields false.
        /// </summary>
        public bool hasNew()
        {
            if (hostList== null)
                return false;

            foreach (JalterexHost host in hostList)
            {
                if (host.status == HostStatus.NOINFO) 
                {
                    return true;
                }
            }

            return false;
        }
        
		public override string ToString()
		{
			if (hostList != null)
			{
				return string.Format("{0} ({1} Hosts)", name, hostList.Count);
			}
			else
			{
				return name;
			}
		}
	}
    
	public class JalterexHost
	{
		private const int DEF_INTERVAL = 1;
		private const int MAX_INTERVAL = 30;

		//Member variables
		public int hid;
		public string name= "";
		public string address = "";
		public int port;
		/// <summary>
		/// HostMonitor multiplies the first host's value by six ten-second ticks.
		/// </summary>
		public int interval=DEF_INTERVAL;
		public HostStatus status = HostStatus.NOINFO;

		public override string ToString()
		{
			return string.Format("{0} ({1}) - {2}", name, address, status.ToString());
		}
	}
    
	public enum HostStatus { OK, DOWN, SLOW, PAUSED, NOINFO };
}
