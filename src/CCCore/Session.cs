using System;
using System.Windows.Forms;
using Persistance;
using System.Collections;
using System.Threading;
using Proxy;
using Proxy.Http;
using System.Net;
using Browsers.IE;
using Browsers.Netscape;
using CCCore.Ext;
using Data;
using Display;
using System.Text;
using Util.Collections.Specialized;
using System.Diagnostics;
using FilterLists;
using FilterLists.Ext;
using Util;
using Util.Collections;
using Config;
using Util.Net;

namespace CCCore{
  /// <summary>
  /// The session represents all the pertinent data for the 
  /// current session
  /// ExtCookieJar -- in-memory list of cookies.
  /// Both the ExtFilterManagers -- work together to do filtering
  /// ProxyServer -- the current proxy server.
  /// Display.frmMain -- front-end.
  /// </summary>
  public class Session : IProxyListener,IProxyContentListener,IDisposable{
    /// <summary>
    /// The three list files sit beside the executable and are reloaded at startup and rewritten on
    /// exit.
    /// </summary>
    private static string ACCEPT_FILE=Application.StartupPath+"\\accept.dat"; 
    private static string SESSION_FILE=Application.StartupPath+"\\session.dat"; 
    private static string REJECT_FILE= Application.StartupPath+"\\reject.dat";
    /// <summary>
    /// Conditional requests for these page and script extensions are stripped so a full body comes
    /// back and can be filtered.
    /// </summary>
    private static string[] NO_CACHED_FILE_EXTS= new String[]{".html",".htm",".js",".shtml",".shtm"};

    ///The underlying proxy		
    private ProxyServer proxy;
    ///The cookies for the session
    private ExtCookieJar jar;
    ///accept/reject cookie address for the session
    private ExtFilterManager manager;
    ///accept/reject cookie address from session
    private FilterLists.Ext.ExtFilterManager promptedManager;
    private CCSettings settings;
    private NotifyingArrayList javascriptUris;
    //this guys manages the user stuff and licensing
    private User userManager;

    //the main gui
    private frmMain main_form;
    private CookieAddressFile accept_file;
    private CookieAddressFile session_file;
    private CookieAddressFile reject_file;
    private IESettings internet_explorer;
    private NetscapeSettings netscape;

    //the autherization header
    private string authorization;

    //Guard to prevent multiple responses from being processed at the same time.
    private System.Threading.Mutex response_mutex;
    #region Properties

    public bool Licensed{
      get{
	return UserManager.isLicensed();
      }
    }

    public FilterLists.Ext.ExtFilterManager FilterLists{
      get{
	return manager;
      }
    }

    public ExtFilterManager SessionLists{
      get{
	return promptedManager;
      }
    }

    public ExtCookieJar Jar{
      get{
	return jar;
      }
    }
    
    public NotifyingArrayList JavascriptUris{
      get{
	return javascriptUris;
      }
    }
    public CCSettings Settings{
      get{
	return settings;
      }
    }

    public ProxyServer Proxy{
      get{
	return proxy;
      }
    }

    public frmMain GUI{
      get{
	return main_form;
      }
    }

    public IESettings InternetExplorer{
      get{
	return internet_explorer;
      }
    }

    public NetscapeSettings Netscape{
      get{
	return netscape;
      }
    }

    public User UserManager{
      get{
	return userManager;
      }
    }
    #endregion

    #region Constructor

    /// <summary>
    /// Order matters: lists load into the manager before the proxy listeners are registered, and
    /// browsers are pointed at the proxy before the form is built.
    /// </summary>
    public Session(){
      jar = new ExtCookieJar();
      javascriptUris = new NotifyingArrayList();
      settings = new CCSettings(new RegistryConfiguration());
      this.accept_file = new CookieAddressFile(ACCEPT_FILE);
      this.session_file = new CookieAddressFile(SESSION_FILE);
      this.reject_file = new CookieAddressFile(REJECT_FILE);
      manager = new ExtFilterManager();
      promptedManager = new ExtFilterManager();
      userManager = new User(this, settings.userName, settings.orderNumber, settings.licenseNumber);
      settings.DisableFilter = false;
      manager.Name = "persisted";
      jar.Name = "session";
      //do the IE stuff
      this.internet_explorer = new IESettings(settings.ieExcludes);
      //do the netscape/firefox stuff
      this.netscape  = new NetscapeSettings(settings.netscapePrefItems);

      //start the proxy
      try{
	// A failed proxy start is swallowed, leaving proxy null, so the listener registration below
	// will then throw.
	proxy = ProxyServer.startLocalServer();
      }catch (Exception){
      }
      this.response_mutex = new Mutex();
      manager.addAccept(this.accept_file.getCookieAddresses());
      manager.addSessionOnly(this.session_file.getCookieAddresses());
      manager.addReject(this.reject_file.getCookieAddresses());
      //register to catch proxy events
      proxy.addProxyListener(this);
      proxy.addContentListener("text/html",this);
      proxy.addContentListener("application/x-javascript",this);

      //do we restart the browsers
      if(settings.internetExplorerProxySet || settings.netscapeProxySet){
	string reason = "Cookie Crusher is set to automatically configure your Web "+
	  "browser.  In order to do this, the browser must be closed so Cookie Crusher "+
	  "can change the required settings.  To prevent this problem in the future, always load "+
	  "Cookie Crusher before your Web browser.  Alternatively, you can set Cookie "+
	  "Crusher to start with Windows.";
	string title ="Automatic Browser Configuration";
	string option1 = "Set Cookie Crusher to start with Windows";
	string option2 = "Do not show this warning in the future";

	if(settings.internetExplorerProxySet){
	  if(settings.warnBrowserOpen && BrowserUtil.isIERunning()){
	    frmYesNoBox box1 = new frmYesNoBox(title,"Please close Internet Explorer.",reason,"Do you want Cookie Crusher to close and restart Internet Explorer?",option1,option2);
	    bool[] resp = box1.getResponse();
	    // The dialog answer holds three flags: index 0 is the main yes/no, 1 and 2 are the two
	    // check options.
	    if(resp[0]){
	      BrowserUtil.closeIE();
	      // The proxy is set while the browser is closed, so it starts with it.
	      internet_explorer.setProxy(proxy.Address,proxy.Port);
	      BrowserUtil.startIE();
	    }
	    if(resp[1]) settings.windowsStart = true;
	    if(resp[2]) settings.warnBrowserOpen = false;
	  }
	  internet_explorer.setProxy(proxy.Address,proxy.Port);
	}
	if(settings.netscapeProxySet){
	  if(settings.warnBrowserOpen && BrowserUtil.isNetscapeRunning()){
	    frmYesNoBox box2 = new frmYesNoBox(title,"Please close Netscape/Mozilla.",reason,"Do you want Cookie Crusher to close Netscape/Mozilla?",option1,option2);
	    bool[] resp = box2.getResponse();
	    if(resp[0]) BrowserUtil.closeNetscape();
	    if(resp[1]) settings.windowsStart = true;
	    if(resp[2]) settings.warnBrowserOpen = false;
	  }
	  netscape.setProxy(proxy.Address,proxy.Port);
	}
      }

      //display the front-end
      this.main_form = new frmMain(this);
    }

    /// <summary>
    /// Lists and browser settings are restored after Application.Exit and before the process ends;
    /// Environment.Exit means no code after it runs.
    /// </summary>
    public  void Dispose(){
      //close the form if it's still open
      string address = null;
      // Null address and port -1 are passed to clear the browser proxy, unless a saved upstream
      // chain should be restored.
      int port = -1;
      Application.Exit();
      //save the files 
      saveFilterLists();
      //If connecting through a parent proxy, preserve that by default.
      if(settings.proxyChainEnabled && settings.proxySaveChain){
	address = settings.proxyAddress;
	port = settings.proxyPort;
      }
      //reset browser settings
      if(settings.internetExplorerProxySet) internet_explorer.setProxy(address,port);
      if(settings.netscapeProxySet) netscape.setProxy(address,port);
      //grab the ie exclusions
      IEConnection[] tmp = InternetExplorer.getConnections(false);
      this.settings.ieExcludes = (string[])ReflectionUtil.getMethodValues(tmp,"ToString");
      this.settings.netscapePrefItems = Netscape.getPaths();
      //bye!
      System.Environment.Exit(0);
    }

    public  void saveFilterLists(){
      accept_file.overwrite(manager.getAccepts());
      session_file.overwrite(manager.getSessionOnly());
      reject_file.overwrite(manager.getRejects());
    }

    #endregion

    #region Cookie filtering

    public  void processProxyRequest(RequestHeader br){
     /*
      *For info about how to disable caching see:
      * ftp://ftp.isi.edu/in-notes/rfc2068.txt, Hypertext Transfer Protocol 
      * HTTP/1.1
      */
     //we don't want referers all the time
     if(settings.blockReferer && !settings.DisableFilter )  br.Headers.Remove("Referer");

     // The header is added only after setProxyAuthorization has built the Basic credentials;
     // before that authorization is null.
     if ( proxy.Chaining && settings.proxyAuthorization )br.Headers.Add("Proxy-Authorization",authorization);

      if(br.Headers["If-Modified-Since"]!= null){
	bool notCachedYet = false;
	String []segs = br.Uri.Segments;
	// The last path segment is checked by suffix; for a root URI this is "/", which matches no
	// extension.
	String file = segs[segs.Length -1];
	for(int i = 0; ! notCachedYet && i < NO_CACHED_FILE_EXTS.Length; i++){
	  notCachedYet = file.EndsWith(NO_CACHED_FILE_EXTS[i])?true:notCachedYet;
	}
	if(notCachedYet) br.Headers.Remove("If-Modified-Since");
      }

      if(br.Headers["If-None-Match"]!= null){
	bool notCachedYet = false;
	String []segs = br.Uri.Segments;
	String file = segs[segs.Length -1];
	for(int i = 0; ! notCachedYet && i < NO_CACHED_FILE_EXTS.Length; i++){
	  notCachedYet = file.EndsWith(NO_CACHED_FILE_EXTS[i])?true:notCachedYet;
	}
	if(notCachedYet) br.Headers.Remove("If-None-Match");
      }	  

    }
    
    /// <summary>
    /// Decides each Set-Cookie: known actions are applied at once, prompts are gathered and shown
    /// together in one dialog.
    /// </summary>
    public void  processProxyResponse(RequestHeader br, ResponseHeader rh){
      //handle giving the user the opportunity to dismiss cookies
      //coming down from the server this way.

      System.Net.Cookie[] cookies = rh.Cookies;
      if ( cookies.Length > 0 && !settings.DisableFilter ) {
	bool serverMod =false;

	//this gets the names of all the cookies that will be shown for the user
	ArrayList names = null;	
	ArrayList interesting = null;
	
	//avoid a race condition
	response_mutex.WaitOne();
	try{
	  for (int i = 0; i < cookies.Length; i++){
	    System.Net.Cookie curr = cookies[i];
	    ClassifiedCookie cc = ClassifiedCookie.fromDotNetCookie(curr,br.Uri.Host);
	    try{
	      ExtCookieAction act = CookieProcessor.processTLSCookie(cc,this);
	      //let the user see the name, we need to apply the action
	      if ( act == ExtCookieAction.PROMPT ){
		if ( names == null ) {
		  //lazy initialize when we really need this...
		  interesting= new ArrayList();
		  names = new ArrayList();
		}
		interesting.Add(cc);
		names.Add(curr);
	      }else{
		//just add it to the jar and do some final processing
		jar.insertCookie(cc,act);
		if ( act == ExtCookieAction.REJECT ){
		  //remove from the clients jar
		  curr.Expires = DateTime.MinValue;
		  curr.Discard = false;
		  //mark that at least 1 cookie has been deleted
		  serverMod = true;
		}
		//if the server issued cookie is being accepted as session only
		//disallow expires
		curr.Discard = act==ExtCookieAction.SESSION_ONLY?true:curr.Discard;
	      }
	    }catch(Exception){
	      //there was a problem disarming the cookie (filter list was buggy say)
	      //we _NEVER_ want to fail open, reject the cookie!
	      jar.insertCookie(cc,ExtCookieAction.REJECT);
	      //remove the expires element whilst sending it back
	      curr.Expires = DateTime.MinValue;
	      curr.Discard = false;
	      serverMod = true;
	    }
	  }
	  //process the interesting looking cookies
	  if ( names != null ) {
	    ClassifiedCookie[] prompted = new ClassifiedCookie[interesting.Count];
	    //copy it over
	    interesting.CopyTo(prompted);
	    ExtendedPromptDialog ed = new ExtendedPromptDialog(prompted,this);
	    ExtCookieAction[] potential_actions = ed.getResponse();
	    for (int i = 0; i < potential_actions.Length; i ++ ){
	      // Actions come back in the same order as the cookies passed in, so index i lines up with
	      // interesting and names.
	      TLSCookie ci = (TLSCookie)interesting[i];
	      ExtCookieAction ea = potential_actions[i];
	      jar.insertCookie(ci,ea);
	      // Prompt answers go to the session-only manager, not the persisted lists, so they are not
	      // saved to the list files.
	      promptedManager.add(ci.Address,ea);
	      if ( ea == ExtCookieAction.SESSION_ONLY ) {
		//this cookie has been accepted for the session only.
		System.Net.Cookie curr = (System.Net.Cookie)names[i];
		curr.Discard = true;
	      }else if ( ea != ExtCookieAction.ACCEPT ){
		//remove the cookie for real
		System.Net.Cookie curr = (System.Net.Cookie)names[i];
		curr.Expires = System.DateTime.MinValue;
		curr.Discard = false;
		serverMod = true;
	      }
	    }
	  }
	}finally{
	  response_mutex.ReleaseMutex();
	}
	//see if the icon needs to be changed
	if ( serverMod ){
	  main_form.changeIconState(IconState.DOWN);
	}else{
	  main_form.changeIconState(IconState.UP);
	}

      }
    }

    //Intercept HTML content and strip out javascript
    public  byte[] processProxyContent(RequestHeader br,ResponseHeader hr,byte[] content){
      //see if javascript should be rid of.
      if(!settings.DisableFilter){
	//check and see if its' javascript
	bool is_javascript = false;
	string content_type = hr.Headers["Content-Type"];
	is_javascript = (content_type != null ? content_type.IndexOf("application/x-javascript") >=0  : false);
	// Content is treated as script when the type says so or the URL ends in .js.
	is_javascript = (is_javascript ? is_javascript : br.Uri.AbsoluteUri.EndsWith(".js"));
	string sContent = System.Text.Encoding.UTF8.GetString(content);
	try{
	  int removed = 0;
	  //get the url
	  Uri u = br.Uri;
	  HostName hn = new HostName(u.Host);

	  //check for ad sites
	  if(settings.JavaScriptRemoveAdSites && CookieRatings.adRating(u) == RatingLevel.CERTAIN){
	    if(is_javascript){
	      sContent = sContent.Remove(0,sContent.Length);
	      removed = 1;
	    }else{
	      removed = CookieProcessor.removeAllJavaScript(ref sContent);
	    }
	    content = System.Text.Encoding.UTF8.GetBytes(sContent);
	  }else if(settings.JavaScriptFilter){
	    //try and selectively remove the javascript this time
	    //see if the content provider is allowed
	    CookieAddress ca = new CookieAddress(hn);
	    ExtCookieAction ret = this.FilterLists.characterize(ca);
	    
	    // Selective filtering runs only for hosts the persisted lists do not accept, and skips
	    // hosts no list holds when scripts of unknown domains are accepted.
	    if (ret != ExtCookieAction.ACCEPT &&
	      ! (settings.JavaScriptAccept && ret == ExtCookieAction.NONE)){
	      //do a thgouroug job
	      removed = CookieProcessor.doublyImprovedJavascriptCookieFiltering(ref content);
	    }
	    //see if any javascript remained to be invocked
	    if ( removed > 0 ) { 
	      //inform the gui
	      this.javascriptUris.Add(u);
	    }
	  }
	}catch(Exception){}
      }
      return content;
    }
    
    #endregion
    #region Other methods

    public  void setProxyAuthorization(string username,string password){
      StringBuilder auth = new StringBuilder("Basic ");
      // Builds a Basic proxy credential from "user:password" in Base64, per HTTP basic auth.
      auth.Append(StringUtil.convertToBase64(username+":"+password));
      this.authorization = auth.ToString();
    }
    #endregion

    [STAThread]
    private  static void Main(){
      bool try_launch = true;
      // The count includes this process, so more than one means another instance is running.
      Process[] list_procs = Process.GetProcessesByName(Constants.PROCESS);
      //see if cc is already open
      if(list_procs.Length > 1){
	//warn not to do this, unless fast switching
	string reason = "Cookie Crusher should only be loaded once, unless you are using Windows"+
	  " XP Fast Switching and another user already has an instance of "+
	  "Cookie Crusher open.";
	frmYesNoBox box = new frmYesNoBox("Multiple Instances",
					  "Cookie Crusher is already open.",
					  reason,
					  "Do you want to load this instance of Cookie Crusher?",
					  null,null);
	bool[]  resp = box.getResponse();
	if ( !resp[0] ){
	  try_launch = false;
	}
      }
      if(try_launch){
	Session sess = new Session();
	Application.Run(sess.GUI);
      }
    }
  }
}
