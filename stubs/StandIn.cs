using System.Net;
using System.Text;

namespace TorleLix.Stubs;

/// <summary>
///     A small HTTP server on 127.0.0.1: each request goes to the handler on a worker thread (it may set
///     headers on the response); the handler's status, content type and text (for application/octet-stream: one char a
///     byte) are the reply. Disposing it stops the listener.
/// </summary>
public sealed class StandIn : IDisposable
{
    private readonly HttpListener _listener = new();

    public StandIn(int port, Func<HttpListenerRequest, HttpListenerResponse, (int Status, string ContentType, string Body)> handler)
    {
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        _listener.Start();
        new Thread(() =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(context, handler));
            }
        }) { IsBackground = true }.Start();
    }

    private static void Answer(HttpListenerContext context, Func<HttpListenerRequest, HttpListenerResponse, (int, string, string)> handler)
    {
        (int status, string type, string body) reply;
        try
        {
            reply = handler(context.Request, context.Response);
        }
        catch (Exception e)
        {
            reply = (500, "text/plain", e.Message);
        }

        var bytes = (reply.type == "application/octet-stream" ? Encoding.Latin1 : Encoding.UTF8).GetBytes(reply.body);
        context.Response.StatusCode = reply.status;
        context.Response.ContentType = reply.type;
        context.Response.ContentLength64 = bytes.Length;
        if (context.Request.HttpMethod != "HEAD")
            context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    public void Dispose() => _listener.Close();
}
