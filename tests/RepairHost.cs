/*
 * Serves the repair files over HTTP on a loopback port. One background thread takes each request,
 * records its unescaped path, and answers with the override's bytes if the path has one, else with
 * RepairServer.Program.Answer's bytes for the root folder. A null body becomes a 404. Count reads
 * the request log under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

/// <summary>
/// The repair server stand-in's answers on a free local port, noting each request; a path in
/// Overrides gets the bytes given there instead (null: 404).
/// </summary>
sealed class RepairHost : IDisposable
{
    public readonly List<string> Requests = new List<string>();
    public readonly Dictionary<string, byte[]> Overrides = new Dictionary<string, byte[]>();
    public readonly string Uri;
    private readonly HttpListener listener = new HttpListener();

    public RepairHost(string root)
    {
        // Binding port 0 lets the OS pick a free port; the probe is stopped so that HttpListener
        // can take that port.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Uri = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(Uri + "/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose closes the listener, GetContext throws and the thread returns.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string path = System.Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                byte[] body;
                // The lock keeps the log consistent for Count callers on the test thread.
                lock (Requests)
                {
                    Requests.Add(path);
                    if (!Overrides.TryGetValue(path, out body))
                        body = RepairServer.Program.Answer(root, path);
                }
                if (body == null)
                    context.Response.StatusCode = 404;
                else
                    context.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the response sends it, with an empty body for a 404.
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    public int Count(string path)
    {
        lock (Requests)
            return Requests.FindAll(p => p == path).Count;
    }

    public void Dispose()
    {
        listener.Close();
    }
}
