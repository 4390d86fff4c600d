/*
 * Either lists the networks a login can see, or, given a network id, runs a NetworkMonitor that
 * prints each network and host as its events arrive until input ends.
 */
using System;

namespace EvnoRix
{
    public class Program
    {
        /// <summary>
        /// With three arguments, lists the login's networks. With a network id as the fourth,
        /// runs a NetworkMonitor on it until Enter or the end of input.
        /// </summary>
        public static int Main(string[] args)
        {
            int networkID = 0;
            // Only three or four arguments pass. A fourth such as "abc" fails TryParse, so the
            // usage line prints and the exit code is 1.
            if (args.Length < 3 || args.Length > 4 || (args.Length == 4 && !int.TryParse(args[3], out networkID)))
            {
                Console.WriteLine("usage: EvnoRix <serverUrl> <email> <passwordSHA1> [networkId]");
                return 1;
            }

            try
            {
                if (args.Length == 3)
                {
                    // The constructor takes email and password first and the server URL last,
                    // unlike the argument order.
                    JalterexServer server = new JalterexServer(args[1], args[2], args[0]);
                    foreach (JalterexNetwork n in server.getNetworkList())
                        Console.WriteLine("{0} {1}", n.nid, n);
                    return 0;
                }

                // The connection settings and handlers are all assigned before Start.
                NetworkMonitor monitor = new NetworkMonitor();
                monitor.ServerUrl = args[0];
                monitor.Username = args[1];
                monitor.Password = args[2];
                monitor.NetworkID = networkID;
                monitor.GetHostsCompleteEvent += delegate(object sender, JalterexNetwork n) { Console.WriteLine(n); };
                monitor.HostCheckCompleteCompleteEvent += delegate(object sender, JalterexHost h) { Console.WriteLine(h); };
                monitor.Start();
                // Blocks until Enter, or returns null at end of input, and then Stop runs.
                Console.ReadLine();
                monitor.Stop();
                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions thrown on this thread end the program with their message and exit
                // code 1.
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
