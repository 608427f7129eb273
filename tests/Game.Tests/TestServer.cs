using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// A small HTTP server on this machine's loopback address and a free port, answering with the test's handler.
/// </summary>
public sealed class TestServer : IDisposable
{
    public sealed class Received
    {
        public string PathAndQuery;
        public string ContentType;
        public byte[] Body;
    }

    public readonly string Url;
    readonly HttpListener listener = new HttpListener();
    readonly List<Received> received = new List<Received>();
    readonly Func<Received, Tuple<int, byte[]>> handler;

    /// <param name="handler">Gives the status and body for a request.</param>
    public TestServer(Func<Received, Tuple<int, byte[]>> handler)
    {
        this.handler = handler;
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://" + IPAddress.Loopback + ":" + port;
        listener.Prefixes.Add(Url + "/");
        listener.Start();
        Task.Run(Serve);
    }

    public List<Received> Requests
    {
        get { lock (received) return new List<Received>(received); }
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            MemoryStream body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            Received request = new Received { PathAndQuery = context.Request.Url.PathAndQuery, ContentType = context.Request.ContentType, Body = body.ToArray() };
            lock (received) received.Add(request);
            Tuple<int, byte[]> reply = handler(request);
            context.Response.StatusCode = reply.Item1;
            context.Response.OutputStream.Write(reply.Item2, 0, reply.Item2.Length);
            context.Response.Close();
        }
    }

    /// <summary>Steps the stand-in's frames (deltaTime of virtual time each, a moment of real time between them, for
    /// the HTTP work on other threads) until done holds; false when maxFrames ran out first.</summary>
    public static bool Pump(Func<bool> done, float deltaTime = 0.1f, int maxFrames = 1000)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done()) return true;
            UnityEngine.Host.Step(deltaTime);
            Thread.Sleep(2);
        }
        return done();
    }

    public void Dispose()
    {
        listener.Close();
    }
}
