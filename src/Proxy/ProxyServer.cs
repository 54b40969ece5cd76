using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using Util;
namespace Proxy
{
	/// <summary>
	/// A proxy server that can be controlled via proxy listeners that supply users with proxied data.
	/// </summary>
	public class ProxyServer : System.IDisposable
	{
		/// <summary>
		/// Bounds startLocalServer's search: ports 5555 through 6555 are tried, 1001 binds in all,
		/// before giving up.
		/// </summary>
		private const int SERVER_RETRY = 1000;			// the maximum number of port iterations to find a server socket
		private const int START_PORT = 5555;			// the default proxy port
		private const int RESTART_RETRY = 100;			// the most rebind attempts, about a second, before restart gives up

		private int port;								// the proxy port

		private Thread server_thread;					// the server's thread
		private TcpListener server_socket;				// the server's core network object
		protected RequestQueue queue;					// the object that stores all request threads and manages their progress
		protected ArrayList stateListeners;				// all StateListeners that are registered with this server
		protected ArrayList serviceListeners;			// all IProxyListeners that are registered with this server
		protected IProxyListener[] listener_array;		// all IProxyListeners that are registered with this server (array)
		protected Hashtable contentListeners;			// all IProxyContentListeners that are registered with this server (<mime-type, listener_arraylist>)
		protected bool are_chaining;					// checks if proxy is chained to other proxy
		protected WebProxy chained_proxy;				// any chained proxy for cascading
		private Mutex server_mutex;						// synchronizes all server methods

		/// <summary> The proxy's name. </summary>
		public string Name;
		/// <summary> Whether or not the server uses threads to service requests or uses the server's own thread. </summary>
		public bool Threaded;

		/// <summary> Gets the server's loopback address (127.0.0.1). </summary>
		public string Address	{	get{ return Data.Constants.DEFAULT_ADDRESS; }	}
		/// <summary> Gets the proxy's listening port on 127.0.0.1. Can only change via the restart() commend. </summary>
		public int Port			{	get{ return port; }			}
		/// <summary> Gets the Uri of the proxy server. </summary>
		public Uri Uri	{	get{	return new Uri("http://" + Address + ':' + port.ToString());		} }
		/// <summary> Gets whether or not the proxy has been initialized. </summary>
		public bool Started		{	get{ return server_thread != null;	}		}
		/// <summary> Gets whether or not the proxy has been suspended(). </summary>
		public bool Suspended	{	get{ return Started ? (server_thread.ThreadState&(ThreadState.Suspended | ThreadState.SuspendRequested)) > 0 : false;	}		}
		/// <summary> Gets or sets whether or not the proxyused a chained cascading proxy (ChainedProxy) for connections. </summary>
		public bool Chaining	{	get{ return are_chaining; }		set{ if(are_chaining != value) are_chaining = value; }	}
		/// <summary> Gets the WebProxy object that this proxy connects to for all requests (typically should be set by chainTo()). </summary>
		public WebProxy ChainedProxy	{	get{ return chained_proxy; }	set{ chained_proxy = value; }	}
		/// <summary> Gets the number of connections that are queued up and waiting to be serviced. </summary>
		public int ConnectionCount		{	get{ return queue.QueuedCount;}		}
		/// <summary> Gets the number of connections that are serviced and are now closed. </summary>
		public int FinishedCount		{	get{ return queue.FinishedCount;}		}
		/// <summary> Gets the number of finished connections that had errors during the service process. </summary>
		public int FinishedWithErrors	{	get{ return queue.ErrorCount;}		}

		/// <summary>
		/// Constructor. Creates a local proxy on the specified port.
		/// </summary>
		public ProxyServer(int port)
		{
			// Only stores the port; nothing is bound until start() runs initialize().
			this.port = port;
			Name = String.Empty;
			Threaded = true;
			server_thread = null;
			server_socket = null;
			this.chained_proxy = null;
			this.are_chaining = false;
			server_mutex = new Mutex(false);
			queue = new RequestQueue();
			// The queue's cleanup thread sleeps 2000 ms between sweeps here, instead of its own 5
			// ms default.
			queue.Delay = 2000;
			stateListeners = new ArrayList();
			serviceListeners = new ArrayList();
			// An empty array rather than null, so requests built before any listener is added
			// still receive a usable listener list.
			listener_array = new IProxyListener[0];
			contentListeners = new Hashtable();
		}

		/// <summary>
		/// Disposes the socket objects as well as terminating all running threads that are running under this server.
		/// </summary>
		public void Dispose()
		{
			if(Started)
			{
				// A suspended thread cannot be aborted, so it is resumed first; queue.Dispose does
				// the same for its own. Stopping the listener then makes a blocked AcceptSocket in
				// run() throw, so the thread is not left waiting inside an accept when it is aborted.
				if(Suspended) server_thread.Resume();
				server_socket.Stop();
				server_thread.Abort();
				server_socket = null;
				server_thread = null;
				// State listeners are told only if the server was running; the queue below is
				// disposed either way.
				ReflectionUtil.getMethodValues(
					(IProxyStateListener[])stateListeners.ToArray(typeof(IProxyStateListener)),
					"proxyStopped",
					new object[]{ this }

				);
			}
			queue.Dispose();
		}

		/// <summary>
		/// Chains this proxy to another proxy that will act as a cascading proxy. Use Chaining to check if the proxy is chained.
		/// This proxy will direct all requests to this other proxy first.
		/// </summary>
		/// <param name="host"> the WebProxy object-- cannot be null </param>
		/// <exception cref="System.ArgumentNullException">If the host was null</exception>
		public WebProxy chainTo(string host, int port)
		{
			if(host == null)
				throw new ArgumentNullException("host");
			// The previous chained proxy is returned so the caller can restore it; Chaining is not
			// switched on here.
			WebProxy old = this.ChainedProxy;
			WebProxy p = new WebProxy(host, port);
			this.ChainedProxy = p;
			return old;
		}

		/// <summary> Allows a IProxyListener implementation to receive server start/stop notification. </summary>
		public void addProxyStateListener(IProxyStateListener listener)
		{
			if(listener != null && !stateListeners.Contains(listener))
				stateListeners.Add(listener);
		}

		/// <summary> Remove a State listener from this server. </summary>
		public void removeProxyStateListener(IProxyStateListener listener)
		{
			if(listener != null && stateListeners.Contains(listener))
				stateListeners.Remove(listener);
		}

		/// <summary>Adds a proxied listener to this server.</summary>
		public void addProxyListener(IProxyListener listener)
		{
			if(listener != null && !this.serviceListeners.Contains(listener))
			{
				serviceListeners.Add(listener);
				// The array is rebuilt as a new object instead of changed in place, so requests
				// already holding the old array keep a stable snapshot.
				this.listener_array = new IProxyListener[serviceListeners.Count];
				serviceListeners.CopyTo(listener_array);
			}
		}
		/// <summary> Removes a proxy listener from this server. </summary>
		public void removeProxyListener(IProxyListener listener)
		{
			if(listener != null && serviceListeners.Contains(listener))
			{
				serviceListeners.Remove(listener);
				this.listener_array = new IProxyListener[serviceListeners.Count];
				serviceListeners.CopyTo(listener_array);
			}
		}

		/// <summary> Registers an IProxyContentListener to listen for the contentType before being delivered to the client. </summary>
		public void addContentListener(string contentType, IProxyContentListener listener)
		{
			if(contentType == null)
				throw new ArgumentNullException("contentType");
			if(listener == null)
				throw new ArgumentNullException("listener");
			// Content listeners are grouped per content type; the first listener for a type
			// creates its list.
			ArrayList l = (ArrayList)contentListeners[contentType];
			if(l == null)
			{
				l = new ArrayList();
				contentListeners.Add(contentType, l);
			}
			// A duplicate registration throws rather than being ignored, unlike the state and
			// service listener methods.
			if(l.Contains(listener))
				throw new ArgumentException("listener was already registered under '" + contentType + "'");
			l.Add(listener);
		}

		/// <summary> Remots an IProxyContentListener from a given contentType. </summary>
		public void removeContentListener(string contentType, IProxyContentListener listener)
		{
			if(contentType == null)
				throw new ArgumentNullException("contentType");
			if(listener == null)
				throw new ArgumentNullException("listener");
			ArrayList l = (ArrayList)contentListeners[contentType];
			if(l != null && l.Contains(listener))
				l.Remove(listener);
		}

		/// <summary>
		/// Starts the server and initializes the listening socket.
		/// </summary>
		/// <returns>true if the server was just started, false if the server was already running.</returns>
		public bool start()	
		{
			// initialize() returns false when already started or when the port cannot be bound,
			// and listeners are told only on a fresh start.
			bool b = initialize();
			if(b)
			{
				ReflectionUtil.getMethodValues(
					(IProxyStateListener[])stateListeners.ToArray(typeof(IProxyStateListener)),
					"proxyStarted",
					new object[]{this}
					);
			}
			return b;
		}

		/// <summary>
		/// Suspends all running threads that are servicing requests for this proxy. The main thread for this server's service queue
		/// will also suspend.
		/// </summary>
		/// <returns>true if the server was suspended, false otherwise.</returns>
		public bool suspend()
		{
			bool b = false;
			// Held so a suspend cannot interleave with run() building and queuing a request.
			server_mutex.WaitOne();
			if(this.Started && !this.Suspended)
			{
				// Thread.Suspend is used while holding server_mutex, so run() is never frozen
				// while it owns the mutex.
				server_thread.Suspend();
				queue.suspend();
				b = true;
				ReflectionUtil.getMethodValues(
					(IProxyStateListener[])stateListeners.ToArray(typeof(IProxyStateListener)),
					"proxySuspended",
					new object[]{this}
				);
			}
			server_mutex.ReleaseMutex();
			return b;
		}
		/// <summary>
		/// Resumes the current running threads that were serving requests for this proxy. Suspend should have been called before this
		/// method.
		/// </summary><returns>true if the server was resumed, false otherwise.</returns>
		public bool resume()
		{
			bool b = false;
			// Unlike suspend(), this does not take server_mutex.
			if(this.Suspended)
			{
				server_thread.Resume();
				queue.resume();
				b = true;
				ReflectionUtil.getMethodValues(
					(IProxyStateListener[])stateListeners.ToArray(typeof(IProxyStateListener)),
					"proxyResumed",
					new object[]{this}
				);
			}
			return b;
		}

		/// <summary>
		/// Restarts the server at its new port and kills off the old server's service queue and all pending requests. Use when a server port needs
		/// to be reset and the server needs to be restarted.
		/// </summary>
		/// <returns>Returns true if the server restarted properly.</returns>
		public bool restart()	{	return restart(port);	}

		/// <summary>
		/// Restarts the server at its new port and kills off the old server's service queue and all pending requests. Use when a server port needs
		/// to be reset and the server needs to be restarted.
		/// </summary>
		/// <returns>Returns true if the server restarted properly.</returns>
		public bool restart(int port)
		{
			bool b = false;
			server_mutex.WaitOne();
			// The new port is stored even if the server was not running, so a later start() binds
			// to it.
			this.port = port;

			if(Started)
			{
				bool ok = false;
				int tries = 0;
				// Same order as Dispose: resume, stop the listener, then abort the accept thread,
				// before clearing both fields so Started becomes false.
				if(Suspended) server_thread.Resume();
				server_socket.Stop();
				server_thread.Abort();
				server_socket = null;
				server_thread = null;
				queue.empty();
				// A fresh queue replaces the emptied one, so the finished and error counts start
				// again from zero after a restart.
				queue = new RequestQueue();
				
				// delay till the server's initialized, giving up after RESTART_RETRY more tries when
				// another program holds the port; the server is then left stopped
				do
				{
					Thread.Sleep(5);
					// Collecting and waiting for finalizers gives the old socket a chance to
					// release the port before each rebind attempt.
					GC.Collect();
					GC.WaitForPendingFinalizers();
					ok = initialize();
				}
				while(!ok && tries++ < RESTART_RETRY);

				if(ok)
					ReflectionUtil.getMethodValues(
						(IProxyStateListener[])stateListeners.ToArray(typeof(IProxyStateListener)),
						"proxyRestarted",
						new object[]{this}
					);
				b = ok;
			}
			server_mutex.ReleaseMutex();
			return b;
		}

		/// <summary> Starts the service and binds the proxy's port. </summary>
		private bool initialize()
		{
			bool b = false;
			if(!Started)
			{
				// Bound to loopback only, so the proxy accepts connections from this machine
				// alone.
				server_socket = new TcpListener(IPAddress.Loopback, port);
		
				try
				{
					server_socket.Start();

					server_thread = new Thread(new ThreadStart(this.run));
					server_thread.Start();
					queue.start();
					b = true;
				}
				catch(SocketException)
				{	// ignore-- typically port is already in use
					// Cleared so a failed bind leaves Started false and a retry can create a new
					// listener.
					server_socket = null;
				}
			}
			return b;
		}

		/// <summary> Runs the server's listener loop. </summary>
		private void run()
		{
			// Guards against run() being entered without a listening socket.
			if(server_socket == null)	// not initialized? start() wasn't called
			{
				string s = "Server wasn't initialized properly using the start() method.";
				throw new ProxyInitializationException(s);
			}
			while(true)
			{
				try
				{
					Socket s = server_socket.AcceptSocket();
					// Taken after accepting so a suspend or restart cannot run while a request is
					// being built and queued.
					server_mutex.WaitOne();
					ServiceHttpRequest sr = Chaining ? new ServiceHttpRequest(s, chained_proxy, this.listener_array, this.contentListeners) :
						new ServiceHttpRequest(s, this.listener_array, this.contentListeners);
					queue.add(sr);
					// When not threaded the request is serviced on this thread, so no further
					// connection is accepted until it finishes.
					if(this.Threaded)
						sr.start();
					else
						sr.service();

					server_mutex.ReleaseMutex();
				}
				catch(SocketException)	// accept socket may be thrown from restart or another thread
				{	
				}
			}
		}

		/// <summary>
		/// Tries to start a local proxy on port starting at 5555. If the server fails to respond, the port is incremented
		/// by 1 and retried until SERVER_RETRY iterations have passed.
		/// </summary>
		/// <returns>Returns an active ProxyServer object or null if the server couldn't load.</returns>
		public static ProxyServer startLocalServer()
		{
			ProxyServer s;
			int retry = 0;
			s = new ProxyServer(START_PORT);
			s.start();
			while(!s.Started && retry < SERVER_RETRY)
			{
				// Each failed bind moves to the next port: 5556 after the first failure, up to
				// 6555.
				s.port = START_PORT + (++retry);
				s.start();
			}
			// Returns the server even when every port failed; callers must check Started.
			return s;
		}
	}
}
