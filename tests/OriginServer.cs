/*
 * The constructor binds a free loopback port and starts a background thread that serves exactly
 * one connection, then stops listening, so each instance answers one request. The serving thread
 * fills RequestHead and RequestBody; tests read them only after Wait. Fetch is the client side: it
 * sends a raw request to the proxy's port and reads until the proxy closes the connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
	/// <summary>
	/// A one-request web server on 127.0.0.1 that records what it was sent and answers with a
	/// given response.
	/// </summary>
	public class OriginServer
	{
		/// <summary>
		/// Port 0 lets the system choose a free port; Port reads the chosen one from the started
		/// listener.
		/// </summary>
		private TcpListener listener;
		private Thread thread;
		/// <summary>
		/// Written by the serving thread; read them after Wait, whose Join makes the writes
		/// visible.
		/// </summary>
		public string RequestHead;
		public byte[] RequestBody;

		public OriginServer(string head, string body)
		{
			listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			thread = new Thread(delegate() { serve(head, body); });
			// A background thread does not keep the process alive when no client ever connects.
			thread.IsBackground = true;
			thread.Start();
		}

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

		public string Url(string path) { return "http://127.0.0.1:" + Port + path; }

		/// <summary>
		/// Waits at most 10 seconds and does not report whether the thread finished.
		/// </summary>
		public void Wait() { thread.Join(10000); }

		private void serve(string head, string body)
		{
			using (Socket s = listener.AcceptSocket())
			{
				string text = "";
				byte[] b = new byte[1];
				// Reads one byte at a time so it stops right after the blank line and leaves the
				// body bytes in the socket for the loop below; it also stops if the peer closes
				// first.
				while (!text.EndsWith("\r\n\r\n") && s.Receive(b) > 0)
					text += (char)b[0];
				RequestHead = text;
				int length = 0;
				// The header is matched ignoring case; 15 is the length of "content-length:", and
				// Trim drops the trailing "\r". Without the header the length stays 0 and the body
				// is empty.
				foreach (string line in text.Split('\n'))
					if (line.ToLower().StartsWith("content-length:"))
						length = int.Parse(line.Substring(15).Trim());
				RequestBody = new byte[length];
				// Receive may return fewer bytes than asked, so it is called until length bytes
				// have arrived.
				for (int read = 0; read < length; )
					read += s.Receive(RequestBody, read, length - read, SocketFlags.None);
				// Content-Length is added from the UTF-8 byte count of body, so head must end with
				// "\r\n" and carry no Content-Length of its own.
				byte[] bytes = Encoding.UTF8.GetBytes(head + "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body);
				s.Send(bytes);
				// Shutting down both directions lets the reading side see end of stream.
				s.Shutdown(SocketShutdown.Both);
			}
			listener.Stop();
		}

		/// <summary>
		/// Sends a request through the proxy at that port and returns the whole answer.
		/// </summary>
		public static string Fetch(int proxyPort, string request)
		{
			using (TcpClient client = new TcpClient("127.0.0.1", proxyPort))
			{
				NetworkStream stream = client.GetStream();
				byte[] bytes = Encoding.UTF8.GetBytes(request);
				stream.Write(bytes, 0, bytes.Length);
				// Set after the write; a Read that waits more than 10 seconds throws instead of
				// hanging.
				client.ReceiveTimeout = 10000;
				System.IO.MemoryStream answer = new System.IO.MemoryStream();
				byte[] buffer = new byte[4096];
				// Reads until Read returns 0, that is until the proxy closes, so the result is the
				// whole answer with headers.
				for (int n; (n = stream.Read(buffer, 0, buffer.Length)) > 0; )
					answer.Write(buffer, 0, n);
				return Encoding.UTF8.GetString(answer.ToArray());
			}
		}
	}
}
