/*
 * Runs a loopback HTTP server for tests. The constructor picks a free port, starts an HttpListener
 * on it and launches an accept loop. For each request, the loop records the method, the path with
 * its query, the content type, the UTF-8 body and the X-Test header. It then answers the request
 * on a separate task through the supplied handler and closes the response. Tests inspect Requests
 * or Hits, and handlers use Write to send text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace velneNex.Umbrella.Tests
{
	/// <summary>
	/// An HTTP server on 127.0.0.1 for the tests: each request is recorded, then answered by the handler.
	/// </summary>
	public sealed class LocalServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly Func<HttpListenerContext, byte[], Task> _handler;

		public LocalServer(Func<HttpListenerContext, byte[], Task> handler)
		{
			_handler = handler;
			// Binding a TcpListener to port 0 lets the system choose a free port; it is stopped at
			// once so HttpListener can take that port.
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Root = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
			free.Stop();
			_listener.Prefixes.Add(Root);
			_listener.Start();
			Task.Run(Serve);
		}

		public string Root { get; private set; }

		/// <summary>
		/// The accept loop adds entries under a lock on this list, and Hits takes the same lock.
		/// </summary>
		public List<(string Method, string Path, string ContentType, string Body, string Header)> Requests { get; } = new List<(string, string, string, string, string)>();

		public int Hits(string path)
		{
			lock (Requests)
			{
				return Requests.FindAll(r => r.Path == path).Count;
			}
		}

		private async Task Serve()
		{
			// If GetContextAsync fails, as once Dispose has closed the listener, the loop ends.
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync();
				}
				catch
				{
					return;
				}
				var body = new MemoryStream();
				// The body is read in full before the request is recorded, so the record and the
				// handler get the same bytes.
				await context.Request.InputStream.CopyToAsync(body);
				lock (Requests)
				{
					Requests.Add((context.Request.HttpMethod, context.Request.Url.PathAndQuery, context.Request.ContentType, Encoding.UTF8.GetString(body.ToArray()), context.Request.Headers["X-Test"]));
				}
				// Each handler runs on its own task so a slow answer does not hold up the next
				// accept; the response is closed only after the handler returns.
				_ = Task.Run(async () =>
				{
					await _handler(context, body.ToArray());
					context.Response.Close();
				});
			}
		}

		public static async Task Write(HttpListenerContext context, string text, int status = 200)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			context.Response.StatusCode = status;
			// The length is the UTF-8 byte count, not the character count: "é" gives 2.
			context.Response.ContentLength64 = bytes.Length;
			await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
