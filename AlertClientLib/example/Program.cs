/*
 * Restarts and then stops the alert service through AlertServiceController, blocking on one shared
 * AutoResetEvent until each completion event fires and prints its outcome. StopAsync is only
 * issued after the restart has signalled.
 */
using System;
using System.ComponentModel;
using System.Threading;
using AlertClientLib;

namespace AlertClientLib.Example
{
    public class Program
    {
        public static void Main(string[] args)
        {
            AlertServiceController controller = new AlertServiceController();
            // Starts unsignalled. Both handlers set it, and each WaitOne consumes one signal, so
            // the two operations never overlap.
            AutoResetEvent done = new AutoResetEvent(false);
            controller.RestartCompleteEvent += delegate(object sender, RunWorkerCompletedEventArgs e) { Report("Restart", controller, e); done.Set(); };
            controller.StopCompleteEvent += delegate(object sender, RunWorkerCompletedEventArgs e) { Report("Stop", controller, e); done.Set(); };

            controller.RestartAsync();
            done.WaitOne();
            controller.StopAsync();
            done.WaitOne();
        }

        private static void Report(string action, AlertServiceController controller, RunWorkerCompletedEventArgs e)
        {
            // A non-null Error means the background work failed, so Status is printed only on
            // success.
            if (e.Error == null)
                Console.WriteLine("{0}: done, service is {1}", action, controller.Status);
            else
                Console.WriteLine("{0}: failed, {1}", action, e.Error.Message);
        }
    }
}
