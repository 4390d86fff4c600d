/*
 * Tests HostMonitor's scanning against a local address and a name under the reserved .invalid
 * domain, which never resolves. checkHosts raises the per-host event for each host in list order,
 * and hostDownEvent once per scan with the hosts whose status changed. clockTigger decides from
 * the first host's interval whether a tick scans, and triggerScan forces the next tick to scan and
 * restarts the clock.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading;
using EvnoRix;
using Xunit;

public class HostMonitorTests
{
    private static JalterexNetwork Network(params string[] addresses)
    {
        JalterexNetwork network = new JalterexNetwork();
        foreach (string address in addresses)
            network.hostList.Add(new JalterexHost { name = address, address = address });
        return network;
    }

    [Fact]
    public void CheckHostsReportsEachHostAndOnlyTheChangedOnes()
    {
        // The loopback host answers and reads OK, while the .invalid host reads DOWN.
        HostMonitor monitor = new HostMonitor { AlertNetwork = Network("127.0.0.1", "down.invalid") };
        List<JalterexHost> checkedHosts = new List<JalterexHost>();
        List<List<JalterexHost>> changes = new List<List<JalterexHost>>();
        monitor.HostCheckCompleteCompleteEvent += (sender, h) => checkedHosts.Add(h);
        monitor.hostDownEvent += (sender, hosts) => changes.Add(hosts);

        monitor.checkHosts();

        Assert.Equal(2, checkedHosts.Count);
        Assert.Equal(HostStatus.OK, checkedHosts[0].status);
        Assert.Equal(HostStatus.DOWN, checkedHosts[1].status);
        // Both hosts leave their initial status on the first scan, so one event carries both of
        // them.
        Assert.Single(changes);
        Assert.Equal(2, changes[0].Count);

        // A second scan with no status changes must not raise hostDownEvent at all.
        monitor.checkHosts();
        Assert.Single(changes);
    }

    [Fact]
    public void ClockScansAtTheFirstHostsPace()
    {
        HostMonitor monitor = new HostMonitor { AlertNetwork = Network("127.0.0.1") };
        int scans = 0;
        monitor.HostCheckCompleteCompleteEvent += (sender, h) => scans++;
        monitor.hostDownEvent += (sender, hosts) => { };

        // Per these asserts, the first tick scans and then only every sixth tick scans at the
        // default interval.
        monitor.clockTigger(null, null);
        Assert.Equal(1, scans);
        for (int i = 0; i < 5; i++)
            monitor.clockTigger(null, null);
        Assert.Equal(1, scans);
        monitor.clockTigger(null, null);
        Assert.Equal(2, scans);

        monitor.triggerScan();
        monitor.clockTigger(null, null);
        Assert.Equal(3, scans);

        // With the first host's interval set to 0, even a triggered tick does not scan.
        monitor.AlertNetwork.hostList[0].interval = 0;
        monitor.triggerScan();
        monitor.clockTigger(null, null);
        Assert.Equal(3, scans);
        // Stops the clock that triggerScan set running so that it does not keep ticking after the
        // test.
        monitor.pause();
    }

    [Fact]
    public void ScanRunsWithoutSubscribersAndAFailedScanKeepsTheClock()
    {
        HostMonitor monitor = new HostMonitor { AlertNetwork = Network("127.0.0.1") };
        // A scan must run even when no handler is attached to either event.
        monitor.checkHosts();
        Assert.Equal(HostStatus.OK, monitor.AlertNetwork.hostList[0].status);

        int scans = 0;
        // An exception thrown by a handler propagates out of clockTigger.
        monitor.HostCheckCompleteCompleteEvent += (sender, h) => { scans++; throw new WebException("upload failed"); };
        Assert.Throws<WebException>(() => monitor.clockTigger(null, null));

        // The clock runs again after the failed scan: its next tick, about 10 s on, scans.
        monitor.triggerScan();
        // Polls for up to 15 s for the clock's own tick after triggerScan to scan again.
        for (int i = 0; i < 150 && scans < 2; i++)
            Thread.Sleep(100);
        monitor.pause();
        Assert.Equal(2, scans);
    }
}
