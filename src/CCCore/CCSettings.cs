/*
 * Stores the program's options as strings in a Config.Configuration and exposes them as typed
 * properties. A write-through NameValueCollection cache sits in front of the configuration. Each
 * scalar property passes a group constant (or null for top-level entries) and a key to
 * getSingleValue/setSingleValue, and each list property passes a group path to
 * getGroupValues/setGroupValues. Reads fill the cache from the config on first use, while writes
 * update the cache and then the config at once. Values are parsed with Convert, so an entry the
 * config returns as null reads as 0 or false, and unparsable text throws FormatException.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using Util;

namespace CCCore {
	/// <summary>
	/// A class representing the different user selected properties for CloseCookies
	/// thus letting one permanently set different program options.
	/// </summary>
	public class CCSettings {

		/// <summary>
		/// Backing store for every setting; each write reaches it right after the cache has been
		/// updated.
		/// </summary>
		private Config.Configuration config;
		/// <summary>
		/// Holds values already read or written, keyed by group + "\\" + name for single values and
		/// by the bare group path for list settings; only list keys carry several values.
		/// </summary>
		NameValueCollection cache;

		/// <summary>
		/// Group paths under which settings are filed, with a backslash separating nested levels;
		/// because the group is part of the cache key, the same key name in two groups (such as
		/// "Domain" under Session and Cookies) stays a separate entry.
		/// </summary>
		private const string CONFIGURE = "Configure";
		private const string CONFIGURE_NETSCAPE = "Configure\\Netscape";
		private const string CONFIGURE_IE = "Configure\\IE";
		private const string COOKIES_NETSCAPE = "Cookies\\Netscape";
		private const string COOKIES_IE = "Cookies\\IE";
		private const string COOKIES = "Cookies";
		private const string RULES = "Rules";
		private const string SESSION = "Session";
		private const string JAVASCRIPT = "JavaScript";
		private const string PRIVACY = "Privacy";

		/// <summary>
		/// A null group concatenates as an empty prefix, so this is cached as "\\Main Width".
		/// Convert.ToInt16 limits what can be read back to -32768..32767 even though the setter
		/// accepts any int; a larger stored value throws OverflowException on read.
		/// </summary>
		public int mainWidth {

			get {return Convert.ToInt16(this.getSingleValue(null, "Main Width"));}
			set {this.setSingleValue(null, "Main Width", value.ToString());}
		}

		public int mainHeight {
			get {return Convert.ToInt16(this.getSingleValue(null, "Main Height"));}
			set {this.setSingleValue(null, "Main Height", value.ToString());}
		}

		public bool DisableFilter {

			// Stored as Boolean.ToString text ("True"/"False"), which Convert.ToBoolean parses
			// back case-insensitively; a missing entry reads as false.
			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "DisableFilter"));}
			set {this.setSingleValue(CONFIGURE, "DisableFilter", value.ToString());}
		}

		public bool windowsStart {

			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "Windows Start"));}
			set {this.setSingleValue(CONFIGURE, "Windows Start", value.ToString());}
		}

		public bool manualStart {

			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "Manual Start"));}
			set {this.setSingleValue(CONFIGURE, "Manual Start", value.ToString());}
		}

		public bool netscapeProxySet {

			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "NetscapeProxySet"));}
			set {this.setSingleValue(CONFIGURE, "NetscapeProxySet", value.ToString());}
		}

		public bool internetExplorerProxySet {

			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "IEProxySet"));}
			set {this.setSingleValue(CONFIGURE, "IEProxySet", value.ToString());}
		}

		public bool proxyChainEnabled {

			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "Proxy Chain"));}
			set {this.setSingleValue(CONFIGURE, "Proxy Chain", value.ToString());}
		}

		public bool proxyAuthorization {

			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "Proxy Authorization"));}
			set {this.setSingleValue(CONFIGURE, "Proxy Authorization", value.ToString());}
		}

		public bool warnBrowserOpen {

			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "Open Browser"));}
			set {this.setSingleValue(CONFIGURE, "Open Browser", value.ToString());}
		}

		/// <summary>
		/// Rebuilt on each read from the separate address, port, username and password entries
		/// rather than kept as one stored value.
		/// </summary>
		public WebProxy chainedProxy {
      
			get {
				WebProxy newProxy = null;
				NetworkCredential netCredential;

				string proxyAddress = this.getSingleValue(CONFIGURE,
				"Proxy Address");
				// A missing port converts to 0, which passes the >= 0 test below and is appended
				// as ":0"; a negative port, such as the -1 the setter writes for a null proxy, is
				// left out of the URI.
				int proxyPort = Convert.ToInt32(this.getSingleValue(CONFIGURE,
				"Proxy Port"));
				string proxyUsername = this.getSingleValue(CONFIGURE,"Proxy Username");
				string password = this.getSingleValue(CONFIGURE,"");

				/*Build a Webproxy with Credentials*/
				if(proxyAddress != null && proxyAddress.Length > 0)
				{
					try
					{
						string proxyString = "http://"+proxyAddress+
							(proxyPort >= 0? ":"+proxyPort : String.Empty);

						Uri proxyAdd = new System.Uri(proxyString);
						newProxy = new WebProxy(proxyAdd);
                  
						// Credentials are attached only when a non-empty username is stored;
						// otherwise Credentials is set to null.
						netCredential = (proxyUsername != null && 
							proxyUsername.Length > 0)?
							new NetworkCredential(proxyUsername, password):
							null;
						newProxy.Credentials = netCredential;
					}
					catch(UriFormatException fe)
					{
						// The parse error is written to the console and the getter returns null,
						// the same result as when no address is stored.
						newProxy = null;
						Console.WriteLine(ExceptionUtil.toString(fe, true, true));
					}              
				}
				return(newProxy);				
			}
			set {
				// Only a NetworkCredential supplies a username and password; any other credentials
				// type, or none, is saved as empty strings.
				NetworkCredential netCredential = (value != null && value.Credentials != null
					&& value.Credentials is NetworkCredential)?
					(NetworkCredential)value.Credentials : null;

				// Only the host part of the proxy Uri is kept, and the getter always rebuilds the
				// scheme as http. A null proxy is saved as an empty address and port -1, which the
				// getter turns back into null because the address is empty.
				string proxyAddress = (value != null) ? value.Address.Host : string.Empty;
				int proxyPort = (value != null) ? value.Address.Port : -1;
				string proxyUsername = (netCredential != null) ? netCredential.UserName : string.Empty;
				string password = (netCredential != null) ? netCredential.Password : string.Empty;
             
				this.setSingleValue(CONFIGURE, "Proxy Address", proxyAddress);
				this.setSingleValue(CONFIGURE, "Proxy Port", proxyPort.ToString());
				this.setSingleValue(CONFIGURE, "Proxy Username",proxyUsername);
				this.setSingleValue(CONFIGURE, "", password); 
			}
		}

		public string proxyAddress {

			get {return this.getSingleValue(CONFIGURE, "Proxy Address");}
			// Writes the same "Proxy Address" entry that chainedProxy reads, so the two views stay
			// in step.
			set {this.setSingleValue(CONFIGURE, "Proxy Address", 
				value.ToString());}
		}

		public int proxyPort {

			get {return Convert.ToInt32(this.getSingleValue(CONFIGURE, "Proxy Port"));}
			set {this.setSingleValue(CONFIGURE, "Proxy Port", 
				value.ToString());}
		}

		public string proxyUsername {

			get {return this.getSingleValue(CONFIGURE, "Proxy Username");}
			set { this.setSingleValue(CONFIGURE, "Proxy Username", value);}
		}

		public string proxyPassword {

			// The stored text goes through StringUtil.convertToBase64 on write and
			// StringUtil.convertFromBase64 on read, so the two conversions must stay paired.
			get {return StringUtil.convertFromBase64(getSingleValue(CONFIGURE, ""));}
			set { this.setSingleValue(CONFIGURE, "", StringUtil.convertToBase64(value));}
		}

		public bool proxySaveChain {

			get {return Convert.ToBoolean(this.getSingleValue(CONFIGURE, "Save Chain"));}
			set {this.setSingleValue(CONFIGURE, "Save Chain", value.ToString());}
		}

		// ---------------------------- Netscape configure items --------------------

		// get the Netscape prefernce items
		public string[] netscapePrefItems {

			// List settings skip the group/name split: the group path itself is both the cache key
			// and the config group.
			get{return this.getGroupValues(CONFIGURE_NETSCAPE);}
			set{this.setGroupValues(CONFIGURE_NETSCAPE, value);}
		}

		// ------------------------- Internet Explorer Cookie Paths -------------------


		public string[] ieExcludes {
      
			get {return this.getGroupValues(CONFIGURE_IE);}
			set {this.setGroupValues(CONFIGURE_IE, value);}
		}

		// --------------------------- Session Settings---------------------------------

		public int sessionDomainWidth {

			// Session integers are saved as decimal text and read with Convert.ToInt32, so a
			// missing entry reads as 0.
			get {return Convert.ToInt32(this.getSingleValue(SESSION, "Domain"));}
			set {this.setSingleValue(SESSION, "Domain", value.ToString());}
		}

		public int sessionNameWidth {

			get {return Convert.ToInt32(this.getSingleValue(SESSION, "Name"));}
			set {this.setSingleValue(SESSION, "Name", value.ToString());}
		}

		public int sessionActionWidth {

			get {return Convert.ToInt32(this.getSingleValue(SESSION, "Action"));}
			set {this.setSingleValue(SESSION, "Action", value.ToString());}
		}

		public int sessionTimeWidth {

			get {return Convert.ToInt32(this.getSingleValue(SESSION, "Time"));}
			set {this.setSingleValue(SESSION, "Time", value.ToString());}
		}

		public int sessionTypeWidth {

			get {return Convert.ToInt32(this.getSingleValue(SESSION, "Type"));}
			set {this.setSingleValue(SESSION, "Type", value.ToString());}
		}

		public int sessionValueWidth {

			get {return Convert.ToInt32(this.getSingleValue(SESSION, "Value"));}
			set {this.setSingleValue(SESSION, "Value", value.ToString());}
		}

		public int sessionExpiresWidth {

			get {return Convert.ToInt32(this.getSingleValue(SESSION, "Expires"));}
			set {this.setSingleValue(SESSION, "Expires", value.ToString());}
		}

		public bool sessionRejects {

			get {return Convert.ToBoolean(this.getSingleValue(SESSION, "Rejects"));}
			set {this.setSingleValue(SESSION, "Rejects", value.ToString());}
		}

		public bool sessionSessionAccepts {

			get {return Convert.ToBoolean(this.getSingleValue(SESSION, "Session Accepts"));}
			set {this.setSingleValue(SESSION, "Session Accepts", value.ToString());}
		}

		public bool sessionAccepts {

			get {return Convert.ToBoolean(this.getSingleValue(SESSION, "Accepts"));}
			set {this.setSingleValue(SESSION, "Accepts", value.ToString());}
		}

		public bool sessionAll {

			get {return Convert.ToBoolean(this.getSingleValue(SESSION, "All"));}
			set {this.setSingleValue(SESSION, "All", value.ToString());}
		}

		public bool sessionAds {

			get {return Convert.ToBoolean(this.getSingleValue(SESSION, "Ads"));}
			set {this.setSingleValue(SESSION, "Ads", value.ToString());}
		}

		public bool sessionECommerce {

			get {return Convert.ToBoolean(this.getSingleValue(SESSION, "ECommerce"));}
			set {this.setSingleValue(SESSION, "ECommerce", value.ToString());}
		}

		public bool sessionTracking {

			get {return Convert.ToBoolean(this.getSingleValue(SESSION, "Tracking"));}
			set {this.setSingleValue(SESSION, "Tracking", value.ToString());}
		}

		public bool sessionUnknown {

			get {return Convert.ToBoolean(this.getSingleValue(SESSION, "Unknown"));}
			set {this.setSingleValue(SESSION, "Unknown", value.ToString());}
		}

		public int sessionMenuItem {

			// Read with Convert.ToInt16, so a stored value must fit -32768..32767 to be read back.
			get {return Convert.ToInt16(this.getSingleValue(SESSION, "Menu Item"));}
			set {this.setSingleValue(SESSION, "Menu Item", value.ToString());}
		}

		// ------------------------------ Cookies -------------------------------------
		// netscape stored cookie paths
		public string[] netscapePaths {

			// May return null, because getGroupValues passes a null from the config straight
			// through.
			get {return this.getGroupValues(COOKIES_NETSCAPE);}
			set {this.setGroupValues(COOKIES_NETSCAPE, value);}
		}

		// internet explorer stored cookie paths
		public string[] iePaths {

			get {return this.getGroupValues(COOKIES_IE);}
			set {this.setGroupValues(COOKIES_IE, value);}
		}

		public int domainWidth {

			// Same key name as the Session "Domain" entry, but cached as "Cookies\\Domain", so the
			// two are independent.
			get {return Convert.ToInt32(this.getSingleValue(COOKIES, "Domain"));}
			set {this.setSingleValue(COOKIES, "Domain", value.ToString());}
		}

		public int nameWidth {

			get {return Convert.ToInt32(this.getSingleValue(COOKIES, "Name"));}
			set {this.setSingleValue(COOKIES, "Name", value.ToString());}
		}

		public int classifyWidth {

			get {return Convert.ToInt32(this.getSingleValue(COOKIES, "Classify"));}
			set {this.setSingleValue(COOKIES, "Classify", value.ToString());}
		}

		public int valueWidth {

			get {return Convert.ToInt32(this.getSingleValue(COOKIES, "Value"));}
			set {this.setSingleValue(COOKIES, "Value", value.ToString());}
		}

		public int expireWidth {

			get {return Convert.ToInt32(this.getSingleValue(COOKIES, "Expire"));}
			set {this.setSingleValue(COOKIES, "Expire", value.ToString());}
		}
    
		public bool netscapeStored {

			get {return Convert.ToBoolean(this.getSingleValue(COOKIES, "Netscape Stored"));}
			set {this.setSingleValue(COOKIES, "Netscape Stored", value.ToString());}
		}

		public string lastPath {

			// String entries are returned as stored, so a missing one can come back as null rather
			// than an empty string.
			get {return this.getSingleValue(COOKIES, "Last Path");}
			set {this.setSingleValue(COOKIES, "Last Path", value);}
		}

		// --------------------------------- Rules ---------------------------------

		public bool adCookie {
			
			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Ad Cookie"));}
			set {this.setSingleValue(RULES, "Ad Cookie", value.ToString());}
		}

		public bool siteCookie {
	
			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Site Cookie"));}
			set {this.setSingleValue(RULES, "Site Cookie", value.ToString());}
		}

		public bool ecommerceCookie {

			get {return Convert.ToBoolean(this.getSingleValue(RULES, "E-Commerce Cookie"));}
			set {this.setSingleValue(RULES, "E-Commerce Cookie", 
					value.ToString());}
		}

		public bool typeOverride {

			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Type Override"));}
			set {this.setSingleValue(RULES, "Type Override", value.ToString());}
		}

		public bool expireFilter {

			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Expire Filter"));}
			set {this.setSingleValue(RULES, "Expire Filter", value.ToString());}
		}

		public bool expireOverride {

			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Expire Override"));}
			set {this.setSingleValue(RULES, "Expire Override", 
					value.ToString());}
		}

		public bool acceptUnknown {

			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Accept Unknown"));}
			set {this.setSingleValue(RULES, "Accept Unknown", value.ToString());}
		}

		public bool acceptUnknownAsSessionOnly {

			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Accept Session Unknown"));}
			set {this.setSingleValue(RULES, "Accept Session Unknown", value.ToString());}
		}

		public bool rejectUnknown {

			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Reject Unknown"));}
			set {this.setSingleValue(RULES, "Reject Unknown", value.ToString());}
		}

		public bool promptUnknown {
			
			get {return Convert.ToBoolean(this.getSingleValue(RULES, "Prompt Unknown"));}
			set {this.setSingleValue(RULES, "Prompt Unknown", value.ToString());}
		}

		public int expireIndex {

			// Reads and writes the same "Expire Index" entry as expirationTimeSpan, so setting
			// either one changes what the other returns.
			get {return Convert.ToInt32(this.getSingleValue(RULES, "Expire Index"));}
			set { this.setSingleValue(RULES, "Expire Index", value.ToString());}
		}

		public Data.ExpirationTimeSpan expirationTimeSpan {

			// Casts the stored integer straight to the enum, so any integer stored there comes
			// back as an enum value, whether or not it names a defined member.
			get { return (Data.ExpirationTimeSpan) Convert.ToInt32(this.getSingleValue(RULES, "Expire Index"));}
			set { this.setSingleValue(RULES, "Expire Index", value.GetHashCode().ToString());}
		}
    
		// --------------------------------- Privacy ---------------------------------

		public bool blockReferer {

			get {return Convert.ToBoolean(this.getSingleValue(PRIVACY, "Referer"));}
			set {this.setSingleValue(PRIVACY, "Referer", value.ToString());}
		}

		// ---------------------------------- JavaScript Filtering  -----------------------

		public bool JavaScriptFilter {

			get {return Convert.ToBoolean(this.getSingleValue(JAVASCRIPT, "JavaScript Filter"));}
			set {this.setSingleValue(JAVASCRIPT, "JavaScript Filter", value.ToString());}
		}

		public bool JavaScriptAccept {

			// Shares the key name "Accept Unknown" with acceptUnknown, but the JavaScript group
			// keeps it a separate entry.
			get {return Convert.ToBoolean(this.getSingleValue(JAVASCRIPT, "Accept Unknown"));}
			set {this.setSingleValue(JAVASCRIPT, "Accept Unknown", value.ToString());}
		}

		public int JavaScriptURLWidth {

			get {return Convert.ToInt32(this.getSingleValue(JAVASCRIPT, "URL Width"));}
			set {this.setSingleValue(JAVASCRIPT, "URL Width", value.ToString());}
		}

		public int JavaScriptCountWidth {

			get {return Convert.ToInt32(this.getSingleValue(JAVASCRIPT, "Count Width"));}
			set {this.setSingleValue(JAVASCRIPT, "Count Width", value.ToString());}
		}

		public bool JavaScriptRemoveAdSites {

			get {return Convert.ToBoolean(this.getSingleValue(JAVASCRIPT, "Remove AdSites"));}
			set {this.setSingleValue(JAVASCRIPT, "Remove AdSites", value.ToString());}
		}

		public int startDateMonth
		{

			get{ return Convert.ToInt32(this.getSingleValue(null, "Second Height"));}
			set{ this.setSingleValue(null, "Second Height",value.ToString());}
		}

		public int startDateDay
		{

			get{ return Convert.ToInt32(this.getSingleValue(null, ""));}
			set{ this.setSingleValue(null, "",value.ToString());}
		}

		public int startDateYear
		{

			get{ return Convert.ToInt32(this.getSingleValue(null, "Second Width"));}
			set{ this.setSingleValue(null, "Second Width",value.ToString());}
		}

		// license stuff
		public string userName {

			// Top-level "Name" is cached as "\\Name", distinct from "Session\\Name" and
			// "Cookies\\Name".
			get {return this.getSingleValue(null, "Name");}
			set {this.setSingleValue(null, "Name", value);}
		}

		public int orderNumber {

			get {return Convert.ToInt32(this.getSingleValue(null, "Order Number"));}
			set {this.setSingleValue(null, "Order Number", value.ToString());}
		}

		public long licenseNumber {

			// Read with Convert.ToInt64, so the full long range round-trips through the stored
			// text.
			get {return Convert.ToInt64(this.getSingleValue(null, "License Number"));}
			set {this.setSingleValue(null, "License Number", value.ToString());}
		}

		/// <summary>
		/// The cache starts empty; nothing is read from config until a property is first read.
		/// </summary>
		public CCSettings(Config.Configuration config) {
			this.config = config;
			this.cache = new NameValueCollection();
		}
      
		public override string ToString() {
      
			// Lists only entries that have passed through the cache, one per line as "key: v1,
			// v2", with the values joined by ArrayUtil.toString; settings never touched do not
			// appear.
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			string[] keys = this.cache.AllKeys;
      
			for(int i=0; i<keys.Length; i++) {
				string[] values = this.cache.GetValues(keys[i]);
				sb.Append( (i>0) ? "\n" : String.Empty ); 
				sb.Append(keys[i]);
				sb.Append(": ");
				sb.Append(ArrayUtil.toString(values, ", "));
			}
			return(sb.ToString());
		}
		
		// search the cache for the setting.  if there, great.  if not, retrieve
		// it from the config file and cache it.
		protected void setSingleValue(string group, string name, string val) {
      
			// Write-through step: Set replaces any existing values so the key keeps a single
			// value, Add is used only for a new key, and the config is written on every call even
			// when the value is unchanged.
			string cache_name = (group + "\\" + name);
			if(Array.IndexOf(this.cache.AllKeys, cache_name) >= 0) {
				this.cache.Set(cache_name, val);
			}
			else {
				this.cache.Add(cache_name, val);
			}
      
			config.setValue(group, name, val);
		}
		
		protected string getSingleValue(string group, string name) {
      
			// A null group yields "\\name", the same key setSingleValue builds for that group and
			// name.
			string cache_name = group + "\\" + name;
			string val = this.cache.Get(cache_name);
			// NameValueCollection.Get returns null both for a missing key and for a key holding
			// only null, so a setting the config returns as null is not remembered and is fetched
			// again on every read.
			if(val == null) {
				val = config.getValue(group, name);
				// If the key already exists here it holds no values, so a non-null value becomes
				// its single entry.
				this.cache.Add(cache_name, val);
			}
			return val;
		}
    
		// special methods for groups of settings

		protected void setGroupValues(string cache_name, string[] val) {
      
			// Dropping the old key first makes the new list replace the previous one rather than
			// be appended to it.
			if(Array.IndexOf(this.cache.AllKeys, cache_name) >= 0) {
				this.cache.Remove(cache_name);
			}
      
			if(val != null) {
				// Each element is added under the same key, so GetValues later returns them in
				// order. An empty or null array leaves the key with no values, which
				// getGroupValues treats as not cached.
				for(int i = 0; i < val.Length; i++) 
					this.cache.Add(cache_name, val[i]);
			}
			else {
				this.cache.Add(cache_name, null);
			}
      
			config.setGroupValues(cache_name, val);
		}
    
		protected string[] getGroupValues(string cache_name) {
      
			// GetValues returns null for a missing key and for one holding no values, so empty or
			// null lists are read from config again on every access.
			string[] values = this.cache.GetValues(cache_name);
			if(values == null) {
				values = config.getGroupValues(cache_name);
				if(values != null) {
					// The loaded items are copied into the cache one by one; the array returned is
					// the one the config produced.
					for(int i = 0; i < values.Length; i++)
						this.cache.Add(cache_name, values[i]);
				}
				else {
					this.cache.Add(cache_name, null);
				}
			}
			return values;
		}
	}
}
