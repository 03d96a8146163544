namespace Tests
{
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// Starts the stand-in for the two sites on a free loopback port and sends the plug-ins' web
    /// requests to it, as http_proxy does for the example.
    /// </summary>
    public class SitesFixture
    {
        public SitesFixture()
        {
            TcpListener listener = Sites.Program.Listen(0);
            new Thread(() => Sites.Program.Serve(listener)) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        }
    }

    [CollectionDefinition("Sites")]
    public class SitesCollection : ICollectionFixture<SitesFixture>
    {
    }
}
