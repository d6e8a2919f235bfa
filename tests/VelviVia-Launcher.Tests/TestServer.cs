/*
 * Gives tests a real HTTP endpoint. A TcpListener on port 0 picks a free loopback port, then an
 * HttpListener takes that URL, and a background loop answers requests one after another. Each
 * answer comes from Routes, and each request's path is recorded in Requested. Tests fill Routes
 * before the code under test calls the server and read Requested afterwards.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MinoFen.Tests;

// Serves fixed bodies by path on a free 127.0.0.1 port; any other path answers 404.
internal sealed class TestServer : IDisposable
{
    private readonly HttpListener listener = new();

    public TestServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        // The probe is stopped so that the HttpListener can bind the same port.
        probe.Stop();
        listener.Prefixes.Add(Url);
        listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public string Url { get; }
    public Dictionary<string, byte[]> Routes { get; } = new();
    public List<string> Requested { get; } = new();

    public void Serve(string path, string body) => Routes[path] = Encoding.UTF8.GetBytes(body);

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, which ends the loop.
            try { context = await listener.GetContextAsync(); }
            catch { return; }
            var path = context.Request.Url.AbsolutePath;
            lock (Requested) Requested.Add(path);
            // Bodies are written without a Content-Type; an unknown path gets a 404 with an empty
            // body.
            if (Routes.TryGetValue(path, out var body)) context.Response.OutputStream.Write(body, 0, body.Length);
            else context.Response.StatusCode = 404;
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
