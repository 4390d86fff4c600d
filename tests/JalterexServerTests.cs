using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using EvnoRix;
using Xunit;

public class JalterexServerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own server on a fresh port and
    /// freshly read data, and posted statuses never carry over between tests.
    /// </summary>
    private readonly StandIn standIn = new StandIn();

    public void Dispose()
    {
        standIn.Dispose();
    }

    [Fact]
    public void NetworkListComesWithHostCounts()
    {
        // Network 0 is enough here because listing networks does not need a chosen network.
        JalterexServer server = standIn.Client(StandIn.PasswordSHA1, 0);

        // Each network's ToString gives its name and host count.
        Assert.Equal(new[] { "Office (3 Hosts)", "Lab (1 Hosts)" }, server.getNetworkList().Select(n => n.ToString()));

        JalterexNetwork[] delivered = null;
        ManualResetEventSlim done = new ManualResetEventSlim();
        server.GetNetworkListCompleteEvent += (sender, e, list) => { delivered = list; done.Set(); };
        server.GetNetworkListAsync();
        Assert.True(done.Wait(10000));
        // The asynchronous call delivers the same networks, identified by nid 1 and 2.
        Assert.Equal(new[] { 1, 2 }, delivered.Select(n => n.nid));
    }

    [Fact]
    public void HostsComeWithoutStatus()
    {
        JalterexServer server = standIn.Client(StandIn.PasswordSHA1, 1);

        JalterexNetwork network = server.getHosts();
        Assert.Equal("Office", network.name);
        Assert.Equal(new[] { "127.0.0.1", "localhost", "printer.invalid" }, network.hostList.Select(h => h.address));
        // No status has been posted yet, so each host comes back as NOINFO.
        Assert.All(network.hostList, h => Assert.Equal(HostStatus.NOINFO, h.status));
        // hasNew holds for this fresh network; once every host has a posted status it turns false,
        // as the next test shows.
        Assert.True(network.hasNew());

        JalterexNetwork delivered = null;
        ManualResetEventSlim done = new ManualResetEventSlim();
        server.GetHostsCompleteEvent += (sender, e, n) => { delivered = n; done.Set(); };
        server.getHostsAsync();
        Assert.True(done.Wait(10000));
        Assert.Equal(3, delivered.hostList.Count);
    }

    [Fact]
    public void StatusChangesAreKeptByTheServer()
    {
        JalterexServer server = standIn.Client(StandIn.PasswordSHA1, 1);
        List<JalterexHost> hosts = server.getHosts().hostList;
        hosts[0].status = HostStatus.OK;
        hosts[1].status = HostStatus.SLOW;
        hosts[2].status = HostStatus.DOWN;

        Assert.True(server.statusChange(hosts));

        // Reading the hosts back through a new request proves the server kept the posted statuses.
        JalterexNetwork network = server.getHosts();
        Assert.Equal(new[] { HostStatus.OK, HostStatus.SLOW, HostStatus.DOWN }, network.hostList.Select(h => h.status));
        Assert.False(network.hasNew());
    }

    [Fact]
    public void ServerErrorsBecomeApiExceptions()
    {
        // A wrong password makes each of the three calls raise the server's code 1 as an
        // ApiException carrying the server's message.
        JalterexServer wrongLogin = standIn.Client("wrong", 1);
        foreach (Action call in new Action[] { () => wrongLogin.getNetworkList(), () => wrongLogin.getHosts(), () => wrongLogin.statusChange(new List<JalterexHost>()) })
        {
            ServralertApiException ex = Assert.Throws<ServralertApiException>(call);
            Assert.Equal(1, ex.Response.Code);
            Assert.Equal("Wrong email or password", ex.Message);
        }

        // Network 3 exists, but not under this user, so both calls that need a network get code 2.
        JalterexServer notMine = standIn.Client(StandIn.PasswordSHA1, 3);
        Assert.Equal(2, Assert.Throws<ServralertApiException>(() => notMine.getHosts()).Response.Code);
        Assert.Equal(2, Assert.Throws<ServralertApiException>(() => notMine.statusChange(new List<JalterexHost>())).Response.Code);
    }

    [Fact]
    public void OtherFailuresAreNotApiExceptions()
    {
        // Network 0 means no network was chosen, and the calls that need one fail with
        // InvalidOperationException, not an API error.
        JalterexServer noNetwork = standIn.Client(StandIn.PasswordSHA1, 0);
        Assert.Throws<InvalidOperationException>(() => noNetwork.getHosts());
        Assert.Throws<InvalidOperationException>(() => noNetwork.statusChange(new List<JalterexHost>()));

        JalterexServer wrongPath = new JalterexServer(StandIn.Email, StandIn.PasswordSHA1, standIn.Url + "/missing");
        WebException notFound = Assert.Throws<WebException>(() => wrongPath.getNetworkList());
        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)notFound.Response).StatusCode);
    }

    [Fact]
    public void AsyncCallsDeliverNullWithTheError()
    {
        // The wrong password fails the list call at the server, while network 0 fails the host
        // call first, so each event carries a different error.
        JalterexServer server = standIn.Client("wrong", 0);
        RunWorkerCompletedEventArgs listDone = null, hostsDone = null;
        // Both start out non-null so that Assert.Null proves the handler received null.
        object list = "", network = "";
        CountdownEvent done = new CountdownEvent(2);
        server.GetNetworkListCompleteEvent += (sender, e, l) => { listDone = e; list = l; done.Signal(); };
        server.GetHostsCompleteEvent += (sender, e, n) => { hostsDone = e; network = n; done.Signal(); };

        server.GetNetworkListAsync();
        server.getHostsAsync();

        Assert.True(done.Wait(10000));
        Assert.Null(list);
        Assert.IsType<ServralertApiException>(listDone.Error);
        Assert.Null(network);
        Assert.IsType<InvalidOperationException>(hostsDone.Error);
    }

    [Fact]
    public void EmptyCredentialsAndNetworkZeroKeepTheEarlierValues()
    {
        JalterexServer server = standIn.Client(StandIn.PasswordSHA1, 1);
        // Per the final assert, an empty email, an empty password or network 0 leaves the earlier
        // setting in place.
        server.setCredentials("", "wrong");
        server.setCredentials("other@example.com", "");
        server.setNetwork(0);

        Assert.Equal("Office", server.getHosts().name);
    }
}
