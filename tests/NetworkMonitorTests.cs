using System;
using System.Linq;
using System.Threading;
using EvnoRix;
using Xunit;

public class NetworkMonitorTests : IDisposable
{
    private readonly StandIn standIn = new StandIn();

    public void Dispose()
    {
        standIn.Dispose();
    }

    [Fact]
    public void StartFetchesPingsAndReportsToTheServer()
    {
        NetworkMonitor monitor = new NetworkMonitor { ServerUrl = standIn.Url, Username = StandIn.Email, Password = StandIn.PasswordSHA1, NetworkID = 1 };
        JalterexNetwork fetched = null;
        // Network 1 holds three hosts, so all three must be checked.
        CountdownEvent allChecked = new CountdownEvent(3);
        monitor.GetHostsCompleteEvent += (sender, n) => fetched = n;
        monitor.HostCheckCompleteCompleteEvent += (sender, h) => allChecked.Signal();

        monitor.Start();
        // The hosts are already fetched when Start returns.
        Assert.Equal(3, fetched.hostList.Count);
        // The first clock tick comes after 10 s and scans at once.
        Assert.True(allChecked.Wait(30000));

        // The changes are posted on the clock's thread right after the last check.
        JalterexServer server = standIn.Client(StandIn.PasswordSHA1, 1);
        JalterexNetwork stored = server.getHosts();
        // Polls for up to 5 s until the server holds a status for every host.
        for (int i = 0; i < 50 && stored.hasNew(); i++)
        {
            Thread.Sleep(100);
            stored = server.getHosts();
        }
        monitor.Stop();

        Assert.Equal(HostStatus.OK, stored.hostList.Single(h => h.address == "127.0.0.1").status);
        // The host under the reserved .invalid domain cannot resolve, so the server must record it
        // as DOWN.
        Assert.Equal(HostStatus.DOWN, stored.hostList.Single(h => h.address.EndsWith(".invalid")).status);
    }

    [Fact]
    public void StartNeedsAllFourSettingsButNoHandler()
    {
        NetworkMonitor monitor = new NetworkMonitor { ServerUrl = standIn.Url, Username = StandIn.Email, Password = StandIn.PasswordSHA1 };

        // NetworkID is still unset, so Start refuses to run.
        Assert.Throws<InvalidOperationException>(() => monitor.Start());

        // With no handler at all, the monitor still fetches, pings and posts the changes.
        monitor.NetworkID = 1;
        monitor.Start();
        JalterexServer server = standIn.Client(StandIn.PasswordSHA1, 1);
        // Polls for up to 30 s because nothing is posted until the clock's first tick, about 10 s
        // after Start.
        for (int i = 0; i < 300 && server.getHosts().hasNew(); i++)
            Thread.Sleep(100);
        monitor.Stop();
        Assert.False(server.getHosts().hasNew());
    }
}
