using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using EvnoRix;
using ServralertApi;

/// <summary>
/// The stand-in alert web server, started in-process on a free loopback port with the shipped
/// data.json, so each test begins from the same data.
/// </summary>
public sealed class StandIn : IDisposable
{
    public const string Email = "demo@example.com";
    public const string PasswordSHA1 = "89e495e7941cf9e40e6980d14a16bf023ccd4c91";

    /// <summary>
    /// Without its trailing slash, which JalterexServer adds.
    /// </summary>
    public readonly string Url;
    private readonly ServralertApiServer server;

    public StandIn()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port;
        server = new ServralertApiServer(Url + "/", Path.Combine(AppContext.BaseDirectory, "data.json"));
        server.Start();
    }

    public JalterexServer Client(string passwordSHA1, int networkID)
    {
        JalterexServer client = new JalterexServer(Email, passwordSHA1, Url);
        client.setNetwork(networkID);
        return client;
    }

    public void Dispose()
    {
        server.Stop();
    }
}
