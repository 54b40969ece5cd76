/*
 * Relays one HTTP exchange between a browser socket and an origin server or parent proxy, on its
 * own thread. `service` reads the request header, rewrites it, passes it to each listener's
 * `processProxyRequest`, connects and forwards header and body. It then reads the response header,
 * passes it to `processProxyResponse`, and streams the body back. When a content listener is
 * registered for the response's content type, the body is buffered instead so the listeners can
 * replace it. The instance is single-use: `start` or `service` may run once, and both sockets are
 * closed when it ends.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Collections;
using System.Net;
using Proxy.Http;
using Util.Collections.Specialized;
using Util;
using Util.Net.Sockets;
namespace Proxy{
 
  public class ServiceHttpRequest : IDisposable{

    private static string[] BUFFERED_TYPES = new string[]{"text/html","text/plain","application/x-javascript"};
    /// <summary>
    /// Shared by all instances and incremented on each construction, so the first instance gets id
    /// 1.
    /// </summary>
    private static int serviceCounter = 0;

    private int serviceId;
    private bool disposed;
    //true when the service is completely finished servicing the 
    //request, or has given up.
    private bool completed;
    //true when the service has been started
    private bool started;

    protected Socket incoming;
    protected Socket toHost;
    protected WebProxy chain;
    /// <summary>
    /// Each listener is called by method name through reflection with the parsed request, and later
    /// with the request and response.
    /// </summary>
    protected IProxyListener[] listeners;
    /// <summary>
    /// Maps a bare content type such as "text/html" to an ArrayList of IProxyContentListener; null
    /// means no body is ever buffered for listeners.
    /// </summary>
    protected Hashtable contentListeners;

    private Thread serviceThread;
    private int errorCount;


    #region Constructors

    /// <summary>
    /// Each shorter constructor funnels into the four-argument one; a missing chain means a direct
    /// connection and missing listeners become an empty array.
    /// </summary>
    public  ServiceHttpRequest(Socket incoming):this(incoming,((WebProxy)null)){}
    public  ServiceHttpRequest(Socket incoming,WebProxy chain):this(incoming,chain,new IProxyListener[0]){}
    public  ServiceHttpRequest(Socket incoming,IProxyListener[] listeners):this(incoming,((WebProxy)null),listeners){}
    public  ServiceHttpRequest(Socket incoming, IProxyListener[] listeners,Hashtable content_listeners):this(incoming,((WebProxy)null),listeners,content_listeners){}
    public  ServiceHttpRequest(Socket incoming, WebProxy chain,IProxyListener[] listeners):this(incoming,chain,listeners,((Hashtable)null)){}


    public  ServiceHttpRequest(Socket incoming, WebProxy chain,IProxyListener[] listeners, Hashtable content_listeners)
      {
	this.incoming = incoming;
	this.chain = chain;
	this.listeners = listeners;
	this.contentListeners = content_listeners;
	started = false;
	completed = false;
	disposed = false;
	serviceId = serviceCounter = serviceCounter + 1;
	serviceThread = null;
	toHost = null;
	errorCount = 0;
      }


    #endregion

    #region Properties

    public bool Started{
      get{
	return started;
      }
    }
    public bool Disposed{
      get{
	return disposed;
      }
    }

    public bool Completed{
      get{
	return completed;
      }
    }
    
    public bool Connected{
      get{
	return incoming.Connected;
      }
    }
    public bool HostContacted{
      get{
	return ( toHost!=null && toHost.Connected );
      }
    }
    
    public int ServiceId{
      get{
	return serviceId;
      }
    }

    public bool HadErrors{
      get{
	return ( errorCount > 0 );
      }
    }

    #endregion

    /// <summary>
    /// Setting disposed makes a running `service` skip further body reads and the buffered send.
    /// </summary>
    public void  Dispose(){
      if(serviceThread!=null && 
	 serviceThread.ThreadState!=ThreadState.Stopped){
	try{
	  serviceThread.Abort();
	}catch (Exception){
	}
      }
      this.disposed = true;
      if ( toHost != null && toHost.Connected ) {
	try{
	  toHost.Close();
	}catch(SocketException){}
      }
      if ( incoming.Connected ) {
	try{
	  incoming.Close();
	}catch(SocketException){}
      }
    }

    public  void  start(){
      this.serviceThread = new Thread(new ThreadStart(this.service));
      this.serviceThread.Start();
    }
    /// <summary>
    /// Runs on the caller's thread; `start` runs it on a new thread instead.
    /// </summary>
    public void  service(){
      //make sure this is the first time this method has been run
      if (this.Started) throw new InvalidOperationException("Service has already been started ( completed = "+Completed
							    +" ). Same service can't be serviced more than once.");
      this.started = true;
      RequestHeader req = null;
      ResponseHeader resp = null;

      try{

	bool usingProxyChain = (chain != null);
	bool needsBuffering = false;
	bool is_buffered = false;
	//read in a full request from the client side
	SocketBufferedReader fromBrowser = new SocketBufferedReader(ref this.incoming);
	// Reads only up to the blank line ending the header; any body stays in the reader for the
	// forwarding below.
	byte[]   request = fromBrowser.readUntil("\r\n\r\n");
	//check to see if a baisc request was sent.
	if(request.Length > 0){
	  req = RequestHeader.parse(request);
	  //make sure proxies maintain our stance
	  req.Headers.Remove("Proxy-Connection");
	  req.Headers.Remove("Keep-Alive");
	  req.Headers.Add("Connection", "close");
	  //remove stupid compression since we can't read it :(
	  req.Headers.Remove("Accept-Encoding");
	  
	  //run some proxy listners
	  ReflectionUtil.getMethodValues(listeners,"processProxyRequest", new Object[]{req});

	  //Now do our processing by passing context.
	  //try and get content length
	  string serv_length = req.Headers["Content-Length"];
	  int length;
	  try{
	    // A missing or non-numeric Content-Length counts as 0, so the readAll branch forwards the
	    // body instead.
	    length = ( serv_length == null ? 0 : Convert.ToInt32(serv_length));
	  }catch (Exception){
	    length = 0;
	  }

	  request = System.Text.Encoding.UTF8.GetBytes(req.ToString(!usingProxyChain));

	  //get a connection
	  toHost = makeConnection(req);
	  toHost.Send(request,0,request.Length,SocketFlags.None);

	  //see if there is any additional content associated with the request -- uglyness
	  if(length >0 ){
	    // The body is copied in 4096-byte blocks; for a length of 10000 that is 2 full blocks and
	    // a 1808-byte remainder.
	    int blocklength = 4096;
	    int block_loop = length /blocklength;
	    int remainder = length % blocklength;
	    for(int i =0; i<block_loop; i++){
	      byte[] act_length_block = fromBrowser.read(blocklength);
	      toHost.Send(act_length_block,0,act_length_block.Length,SocketFlags.None);
	    }
	    if(remainder > 0){
	      byte[] length_block = fromBrowser.read(remainder);
	      toHost.Send(length_block,0,length_block.Length,SocketFlags.None);
	    }
	  }else{
	    byte[] residual = fromBrowser.readAll();
	    if(residual.Length > 0) toHost.Send(residual,0,residual.Length,SocketFlags.None);
	  }

	  //get the response
	  SocketBufferedReader fromHost = new SocketBufferedReader(ref toHost);
	  byte[] chunk = null;
	  // Accepts a header ending in either CRLF or bare-LF form.
	  byte[] response = fromHost.readUntilAny(new string[]{"\n\r\n","\n\n"});
	  if (response.Length>0){
	    string header_string = System.Text.Encoding.UTF8.GetString(response);
	    try{
	      resp = ResponseHeader.parse(header_string);
	    }catch(Exception ex){
	      // A reply that fails to parse and has no "HTTP" prefix is treated as a header-less
	      // response. It gets a synthetic 200 OK, and the bytes already read become the first body
	      // chunk. A failing reply that does start with "HTTP" is rethrown to the outer catch.
	      if(!header_string.StartsWith("HTTP")){
		resp = new ResponseHeader(new Version(1,0),HttpStatusCode.OK, "OK");
		chunk = response;
	      }else{
		errorCount ++;
		throw ex;
	      }
	    }
	    
	    //run some proxy listners
	    ReflectionUtil.getMethodValues(listeners,"processProxyResponse", new Object[]{req,resp});
	    
	    //Now do our processing by passing context.
	    //Actually do the proxying, forward the response
	    resp.Headers.Remove("Connection");
	    resp.Headers.Remove("Proxy-Connection");
	    resp.Headers.Add("Connection","close");

	    //do we need to buffer the content?
	    string content_type = resp.Headers["Content-Type"];
	    // Drops parameters, so "text/html; charset=utf-8" becomes "text/html" to match the
	    // listener keys.
	    content_type = ( (content_type != null  && content_type.IndexOf(';') >0) ?  content_type.Substring(0,content_type.IndexOf(';')) : content_type);
	    needsBuffering = ( is_buffered && content_type != null && Array.IndexOf(BUFFERED_TYPES,content_type) >=0 );
	    needsBuffering = (needsBuffering || ( content_type != null && contentListeners != null && contentListeners.Contains(content_type)));
	    //we cache the first bit of the buffer here in case we need the whole thing.
	    ByteArrayFragments buffer = null;
	    if(needsBuffering){
	      buffer = new ByteArrayFragments();
	    }else{
	      // Unbuffered responses send their header before the body; buffered ones wait until the
	      // final length is known.
	      byte[] send = System.Text.Encoding.UTF8.GetBytes(resp.ToString());
	      try{
		incoming.Send(send,send.Length,SocketFlags.None);
	      }catch(SocketException){
		errorCount ++;
		chunk = null;
	      }
	    }

	    // A chunk kept from the header-less case is sent as-is. Otherwise the first read happens
	    // only while the service is undisposed and the client is still connected.
	    chunk = (chunk != null || Disposed || ! incoming.Connected)? chunk : fromHost.read(4096);
	    while( chunk != null && chunk.Length > 0){
	      try{
		if(needsBuffering){
		  buffer.addFragment(chunk);
		}else{
		  incoming.Send(chunk,chunk.Length, SocketFlags.None);
		}
		// An empty or null read ends the loop, normally when the host closes the connection.
		chunk = fromHost.read(4096);
	      }catch (SocketException){
		//client terminated the connection!
		chunk = null;
		errorCount++;
	      }
	    }

	    if(needsBuffering && !Disposed){
 	      byte[] raw_content= ( buffer.Length > 0  ? buffer.getBytes() : new byte[0]);
	      //run any content listeners on this thing
	      ArrayList l = (ArrayList)contentListeners[content_type];
	      if(l != null){
		// Listeners are chained: each receives the content returned by the previous one, in list
		// order.
		for(int i =0; i<l.Count; i++){
		  IProxyContentListener listener = (IProxyContentListener)l[i];
		  raw_content = listener.processProxyContent(req,resp,raw_content);
		}
	      }
	      //make sure the content length gets set appropriately
	      if(resp.Headers["Content-Length"] != null){
		resp.Headers.Set("Content-Length", raw_content.Length.ToString());
	      }
	      byte[] header_block = System.Text.Encoding.UTF8.GetBytes(resp.ToString());
	      try{
		incoming.Send(header_block,0,header_block.Length,SocketFlags.None);
		incoming.Send(raw_content);
	      }catch(SocketException){
		errorCount++;
	      }
	    }

	  }else{
	    //error condition
	    errorCount++;
	  }

	}

      }catch (Exception){
	errorCount++;
      }
      // Marked completed whether the exchange succeeded or not; failures show up only through
      // HadErrors.
      this.completed = true;
      //cleanup
      try{
	if ( toHost != null ) toHost.Close();
      }catch (Exception){}
      try{
	incoming.Close();
      }catch (Exception){}
    }

    public  override string ToString(){
      return serviceId.ToString();
    }
    
    private  Socket makeConnection(RequestHeader request){
      Socket h;
      bool using_chain = ( this.chain != null );
      // Connects to the parent proxy when chaining, otherwise to the request's host and port. In
      // both cases the first address DNS returns is used.
      IPAddress add = using_chain ? Dns.Resolve(chain.Address.Host).AddressList[0] : Dns.Resolve(request.Uri.Host).AddressList[0];   
      IPEndPoint ep = using_chain ? new IPEndPoint(add,chain.Address.Port) : new IPEndPoint(add,request.Uri.Port);
      h = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
      try{
	h.Connect(ep);
      }catch (SocketException){
	// The socket is closed before the error propagates to `service`'s outer catch.
	h.Close();
	throw;
      }
      return h;
    }


  }
}
