using System;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
namespace CCCore {
	/// <summary> Filters out TLSCookies and also provides extra functions such as
	/// removing Jscript cookie generators.
	/// </summary>
	
	public class CookieProcessor {

        private static string JS_BEGIN_COMMENT = "/*";
        private static string JS_END_COMMENT = "*/";

        /// <summary> Determines the action to take on a cookie from the filter lists and settings.
        /// </summary>
        public static Data.ExtCookieAction processTLSCookie(Data.TLSCookie cookie, Session session) {
            if (session == null) throw new System.ArgumentNullException("session");
            if (cookie == null) throw new System.ArgumentNullException("cookie");

            // Extended Filter Action
            Data.ExtCookieAction action;
            Data.CookieAddress address;
            Data.Classification classification;

            FilterLists.Ext.ExtFilterManager userLists = session.FilterLists;
            FilterLists.Ext.ExtFilterManager sessionLists = session.SessionLists;

            // get settings
            CCSettings settings = session.Settings;

            classification = cookie is Data.ClassifiedCookie ? ((Data.ClassifiedCookie)cookie).getClassification() : Data.TLSCookie.classify(cookie);
            address = cookie.Address;
            action = userLists != null ? userLists.characterize(address) : Data.ExtCookieAction.NONE;
            // Extended actions from the user lists win unless typeOverride is set; with
            // typeOverride the cookie type can replace a list result, and a type with no matching
            // setting leaves the list action as it was.
            if (action == Data.ExtCookieAction.NONE || settings.typeOverride) {
                switch (classification.getType()) {
                    case Data.CookieType.AD:
                        action = settings.adCookie ? Data.ExtCookieAction.REJECT : action;
                        break;
                    case Data.CookieType.ECOMMERCE:
                        action = settings.ecommerceCookie ? Data.ExtCookieAction.ACCEPT : action;
                        break;
                    case Data.CookieType.SITETRACKING:
                        action = settings.siteCookie ? Data.ExtCookieAction.REJECT : action;
                        break;
                }
            }

            //attribute filtering
            if (action == Data.ExtCookieAction.NONE || (settings.expireOverride && !settings.typeOverride)) {
                // if expirefiltering is on and the cookies has not been rejected
                if (settings.expireFilter) {
                    // One "now" is taken so that every span in the switch measures from the same
                    // instant.
                    DateTime now = DateTime.Now;
                    switch (settings.expirationTimeSpan) {
                        case Data.ExpirationTimeSpan.SESSION:
                            // if cookie is a session cookie
                            action = cookie.SessionOnly ? Data.ExtCookieAction.ACCEPT : action;
                            break;
                        case Data.ExpirationTimeSpan.ONE_DAY:
                            // A cookie that has already expired gives a negative day count and is
                            // always accepted here.
                            if (cookie.getExpDate().Subtract(now).TotalDays < 1) action = Data.ExtCookieAction.ACCEPT;
                            break;
                        case Data.ExpirationTimeSpan.THREE_DAYS:
                            if (cookie.getExpDate().Subtract(now).TotalDays < 3) action = Data.ExtCookieAction.ACCEPT;
                            break;
                        case Data.ExpirationTimeSpan.ONE_WEEK:
                            if (cookie.getExpDate().Subtract(now).TotalDays < 7) action = Data.ExtCookieAction.ACCEPT;
                            break;
                        case Data.ExpirationTimeSpan.TWO_WEEKS:
                            if (cookie.getExpDate().Subtract(now).TotalDays < 14) action = Data.ExtCookieAction.ACCEPT;
                            break;
                        case Data.ExpirationTimeSpan.ONE_MONTH:

                            DateTime expDate = cookie.getExpDate();
                            TimeSpan timeSpan = expDate.Subtract(now);
                            action = timeSpan.TotalDays < 28 ? Data.ExtCookieAction.ACCEPT : action;
                            // From 28 days to under 32 the month length decides. For example, from
                            // 15 Feb to 15 Mar is 28 days; the months differ, but now.Day >=
                            // expDate.Day (15 >= 15), so the cookie counts as within one month.
                            if (timeSpan.TotalDays >= 28 && timeSpan.TotalDays < 32) action = now.Month == expDate.Month || now.Day >= expDate.Day ? Data.ExtCookieAction.ACCEPT : action;
                            break;
                    }
                }
            }
            //unknown filtering
            if (action == Data.ExtCookieAction.NONE) {
                action = settings.rejectUnknown ? Data.ExtCookieAction.REJECT : action;
                action = settings.acceptUnknownAsSessionOnly ? Data.ExtCookieAction.SESSION_ONLY : action;
                action = settings.acceptUnknown ? Data.ExtCookieAction.ACCEPT : action;
            }

            //scan if default
            action = action == Data.ExtCookieAction.NONE ? sessionLists.contains(address) : action;

            return action;
        }

        public static int removeHtmlJavaScriptCookies(ref string html) {
            string lowerHtml = html.ToLower();
            int offset = 0;
            int[] scripts = Util.StringUtil.indexPositions(lowerHtml,"<script",false);
            char[] WS = new char[]{' ','\t'};
            char[] markers = new char[] {'\n',';','}',')','(','{','>',',','\r' };//necessary chars before a cookie setter command
            char[] scriptCrossesWhenFound = new char[]{'\n',';','}','<','\r' } ; //scripts cant cross this marker when looking for a setter = on cookie
            int numRemoved = 0;
            for(int j=0;j<scripts.Length;j++) {
                //make sure there is white space or an end tag after the script declaration
                int index = scripts[j];
                // index + 7 is the first character after "<script"; this keeps tags such as
                // "<scripts" from matching. If a document ends exactly after "<script", this index
                // is out of range.
                if(html[index+7+offset]==' '||html[index+7+offset]=='>') {
                    // lowerHtml is never changed, so its positions need no offset.
                    int endScriptIndex = lowerHtml.IndexOf("</script>",index+1);
                    // A script with no closing tag gets length 0 and is skipped.
                    int length = (endScriptIndex==-1)?0:endScriptIndex-index;
                    if(length>0) {
                        string script = lowerHtml.Substring(index,length);
                        string[] documents = getDocumentVariables(script,"document");
                        string[] windows = getDocumentVariables(script,"window");
                        // Room for every window.document pairing followed by the plain document
                        // names. With 2 documents and 1 window that is 2*1+2 = 4 entries.
                        string[] docVariations = new string[documents.Length*windows.Length+documents.Length];
                        //get variations for each document
                        for(int k=0;k<windows.Length;k++) {
                            for(int n=0;n<documents.Length;n++) {
                                docVariations[k*documents.Length+n]=windows[k]+"."+documents[n];
                            }
                        }
                        //add the old document variations back in
                        Array.Copy(documents,0,docVariations,documents.Length*windows.Length,documents.Length);
                        //search for occurrances of all the document variations in text order, so that
                        //offset counts only the wraps made ahead of each write
                        SortedList cookieList = new SortedList();
                        for(int n=0;n<docVariations.Length;n++) {
                            string doc = docVariations[n] + ".cookie";
                            doc = doc.ToLower();
                            //search for all <doc>.cookie occurances
                            foreach(int found in Util.StringUtil.indexPositions(script,doc)) cookieList.Add(found,doc);
                        }//end iterator for documents
                        foreach(int pos in cookieList.Keys) {
                            string doc = (string)cookieList[pos];
                            int prevNonWS = Util.StringUtil.previousIndexOfAnyOtherThan(script,pos,WS);
                            int nextNonWS = Util.StringUtil.indexOfAnyOtherThan(script,pos+doc.Length-1,WS);
                            char prev = prevNonWS==-1 ? '\0' : script[prevNonWS];
                            char next = nextNonWS==-1 ? '\0' : script[nextNonWS];
                            char nextNext = (nextNonWS==-1) || nextNonWS>=(script.Length-1) ? '\0' : script[nextNonWS+1];
                            // A write is assumed only when a statement boundary comes before
                            // it and a single '=' follows, so reads and "==" comparisons stay
                            // untouched.
                            if(Array.IndexOf(markers,prev)>=0&&next=='='&&nextNext!='=') {
                                int startCookie = pos;
                                int end = Util.StringUtil.unquotedIndexOfAny(script,pos,scriptCrossesWhenFound,true);
                                // The end is pulled back one character unless it is a ';', so
                                // the ';' ends up inside the comment and any other terminator
                                // stays outside it.
                                end-=(end==-1 || script[end]==';')?0:1;
                                end=end==-1?script.Length-1:end;
                                //set the true position starting points accounting for the fact that +4 chars will be added to each script for each line added
                                //AKA offset+X where X is the # of removed scripts so far

                                html = html.Insert(index+startCookie+offset,JS_BEGIN_COMMENT);
                                // The closing marker goes after the end character. The extra
                                // JS_END_COMMENT.Length makes up for the two characters just
                                // inserted by the opening marker, which has the same length.
                                html = html.Insert(index+end+1+JS_END_COMMENT.Length+offset,JS_END_COMMENT);
                                // Each wrap adds four characters, and every later position in
                                // this and later scripts moves by that much.
                                offset = offset+JS_BEGIN_COMMENT.Length+JS_END_COMMENT.Length;
                                numRemoved++;
                            }//end if found marker and write in
                        }//end positions interator
                    }//end if script is closed
                }//end if a valid char is in the scripting tag
            }//end looping script tags

            return numRemoved;
        }//end removeHtmlJavaScriptCookies

        /// <summary>
        /// Filters Cookies out of javascript and returns the number of cookies removed.
        /// </summary>
        /// <param name="javascript"></param>
        /// <returns></returns>
        public static int removeJavaScriptCookies(ref string javascript) {
            string lowerJavascript = javascript.ToLower();
            int offset = 0;
            char[] WS = new char[]{' ','\t'};
            char[] markers = new char[] {'\n',';','}',')','(','{','>',',','\r' };//necessary chars before a cookie setter command
            char[] scriptCrossesWhenFound = new char[]{'\n',';','}','<' } ; //script cross this marker when looking for a setter = on cookie

            int numRemoved = 0;
            //get an array of possible document variations
            string[] documents = getDocumentVariables(javascript,"document");
            string[] windows = getDocumentVariables(javascript,"window");
            string[] docVariations = new string[documents.Length*windows.Length+documents.Length];
            //get variations for each document
            for(int j=0;j<windows.Length;j++) {
                for(int k=0;k<documents.Length;k++) {
                    docVariations[j*documents.Length+k]=windows[j]+"."+documents[k];
                }
            }
            //add the old document variations back in
            Array.Copy(documents,0,docVariations,documents.Length*windows.Length,documents.Length);
            documents = docVariations;

            // A SortedList keyed by position handles matches in text order, so offset only has to
            // account for earlier insertions. If two names start at the same position, Add throws.
            SortedList cookieList = new SortedList();//all found positions in document order
            for(int j=0;j<documents.Length;j++) {
                string doc = documents[j] + ".cookie";
                doc = doc.ToLower();
                int[] positions = Util.StringUtil.indexPositions(lowerJavascript,doc);
                Console.WriteLine(doc);
                for(int k=0;k<positions.Length;k++) cookieList.Add(positions[k],doc);
            }
            int[] writePositions = new int[cookieList.Count];
            // scan for respective neighbors and find all positions
            cookieList.Keys.CopyTo(writePositions,0);

            for(int j=0;j<writePositions.Length;j++) {
                int pos = writePositions[j];
                string doc = (string)cookieList[pos];
                int prevNonWS = Util.StringUtil.previousIndexOfAnyOtherThan(lowerJavascript,pos,WS);
                int nextNonWS = Util.StringUtil.indexOfAnyOtherThan(lowerJavascript,pos+doc.Length-1,WS);
                char prev = prevNonWS==-1 ? '\0' : lowerJavascript[prevNonWS];
                char next = nextNonWS==-1 ? '\0' : lowerJavascript[nextNonWS];
                char nextNext = (nextNonWS==-1) || nextNonWS>=(lowerJavascript.Length-1) ? '\0' : lowerJavascript[nextNonWS+1];
                if(Array.IndexOf(markers,prev)>=0&&next=='='&&nextNext!='=') {
                    int startCookie = pos;
                    int end = Util.StringUtil.unquotedIndexOfAny(lowerJavascript,pos,scriptCrossesWhenFound,true);
                    // Here only a '}' terminator is stepped back over, so ';' and a newline fall
                    // inside the comment while a closing brace stays live.
                    end-=(end==-1 || lowerJavascript[end]!='}')?0:1;
                    end=end==-1?lowerJavascript.Length-1:end;
                    javascript = javascript.Insert(startCookie+offset,JS_BEGIN_COMMENT);
                    javascript = javascript.Insert(end+1+JS_END_COMMENT.Length+offset,JS_END_COMMENT);
                    offset = offset+JS_BEGIN_COMMENT.Length+JS_END_COMMENT.Length;
                    numRemoved++;
                }//end if found marker and write in
            }
            return numRemoved;
        }

        public static int improvedJavascriptCookieFiltering(ref byte[] bytes) {

            ArrayList removeList = new ArrayList();
            StringBuilder sb = new StringBuilder();
            foreach(byte b in bytes) sb.Append((char)b);
            string javascript = sb.ToString();
            string lowerJavascript = javascript.ToLower();

            char[] WS = new char[]{' ','\t'};
            char[] markers = new char[] {'\n',';','}',')','(','{','>',',','\r' };//necessary chars before a cookie setter command
            char[] revMarkers = new char[] {'\n',';','}','<' };//chars that end a cookie setter command

            int numRemoved = 0;
            //get an array of possible document variations
            string[] documents = getDocumentVariables(javascript,"document");
            string[] windows = getDocumentVariables(javascript,"window");
            string[] docVariations = new string[documents.Length*windows.Length+documents.Length];
            //get variations for each document
            for(int j=0;j<windows.Length;j++) {
                for(int k=0;k<documents.Length;k++) {
                    docVariations[j*documents.Length+k]=windows[j]+"."+documents[k];
                }
            }
            //add the old document variations back in
            Array.Copy(documents,0,docVariations,documents.Length*windows.Length,documents.Length);
            documents = docVariations;

            SortedList cookieList = new SortedList();//all found positions in document order
            for(int j=0;j<documents.Length;j++) {
                string doc = documents[j] + ".cookie";
                doc = doc.ToLower();
                int[] positions = Util.StringUtil.indexPositions(lowerJavascript,doc);
                Console.WriteLine(doc);
                for(int k=0;k<positions.Length;k++) cookieList.Add(positions[k],doc);
            }
            int[] writePositions = new int[cookieList.Count];
            // scan for respective neighbors and find all positions
            cookieList.Keys.CopyTo(writePositions,0);

            for(int j=0;j<writePositions.Length;j++) {
                int pos = writePositions[j];
                string doc = (string)cookieList[pos];
                int prevNonWS = Util.StringUtil.previousIndexOfAnyOtherThan(lowerJavascript,pos,WS);
                int nextNonWS = Util.StringUtil.indexOfAnyOtherThan(lowerJavascript,pos+doc.Length-1,WS);
                char prev = prevNonWS==-1 ? '\0' : lowerJavascript[prevNonWS];
                char next = nextNonWS==-1 ? '\0' : lowerJavascript[nextNonWS];
                char nextNext = (nextNonWS==-1) || nextNonWS>=(lowerJavascript.Length-1) ? '\0' : lowerJavascript[nextNonWS+1];
                if(Array.IndexOf(markers,prev)>=0&&next=='='&&nextNext!='=') {
                    int startCookie = pos;
                    int end = Util.StringUtil.unquotedIndexOfAny(lowerJavascript,pos,revMarkers,true);
                    end-=(end==-1 || lowerJavascript[end]!='}')?0:1;
                    end=end==-1?lowerJavascript.Length-1:end;
                    //signals the regions of the cookie writes which will be commented out
                    removeList.Add(startCookie);
                    // Entries come in pairs, start and then end+1, in ascending order because
                    // writePositions is sorted. The copy loop below depends on that order.
                    removeList.Add(end+1);
                    numRemoved++;
                }//end if found marker and write in
            }
            // add all negative space found to byte array
            if(numRemoved>=0) {
                int start = 0;
                int index = 0;
                int length = 0;

                // Each write adds 4 bytes and adds 2 list entries, so Count*2 extra bytes is
                // exactly enough.
                length = bytes.Length+removeList.Count*2;
                byte[] filteredBytes = new byte[length];
                for(int j=0;j<removeList.Count;j++) {
                    // j is advanced inside the body as well, so each pass reads one start/end
                    // pair.
                    int low = (int)removeList[j++];
                    int high = (int)removeList[j];
                    int cpLength = low-start;
                    Array.Copy(bytes,start,filteredBytes,index,cpLength);
                    index+=cpLength;
                    filteredBytes[index++]=(byte)'/';
                    filteredBytes[index++]=(byte)'*';
                    cpLength=high-low;
                    Array.Copy(bytes,low,filteredBytes,index,cpLength);
                    index+=cpLength;
                    filteredBytes[index++]=(byte)'*';
                    filteredBytes[index++]=(byte)'/';
                    start=high;
                }
                if(start<bytes.Length) Array.Copy(bytes,start,filteredBytes,index,bytes.Length-start);
                bytes=filteredBytes;
            }
            return numRemoved;
        }

        public static int doublyImprovedJavascriptCookieFiltering(ref byte[] bytes) {
            string javascript;
            StringBuilder sb = new StringBuilder();
            foreach(byte b in bytes) sb.Append((char)b);
            javascript = sb.ToString();
            string lowerJavascript = javascript.ToLower();

            char[] WS = new char[]{' ','\t'};
            char[] markers = new char[] {'\n',';','}',')','(','{','>',',','\r' };//necessary chars before a cookie setter command
            char[] revMarkers = new char[] {'\n',';','}','<' };//chars that end a cookie setter command

            int numRemoved = 0;
            //get an array of possible document variations
            string[] documents = getDocumentVariables(javascript,"document");
            string[] windows = getDocumentVariables(javascript,"window");
            string[] docVariations = new string[documents.Length*windows.Length+documents.Length];
            //get variations for each document
            for(int j=0;j<windows.Length;j++) {
                for(int k=0;k<documents.Length;k++) {
                    docVariations[j*documents.Length+k]=windows[j]+"."+documents[k];
                }
            }
            //add the old document variations back in
            Array.Copy(documents,0,docVariations,documents.Length*windows.Length,documents.Length);
            documents = docVariations;

            SortedList cookieList = new SortedList();//all found positions in document order
            for(int j=0;j<documents.Length;j++) {
                string doc = documents[j] + ".cookie";
                doc = doc.ToLower();
                int[] positions = Util.StringUtil.indexPositions(lowerJavascript,doc);
                Console.WriteLine(doc);
                for(int k=0;k<positions.Length;k++) cookieList.Add(positions[k],doc);
            }
            int[] writePositions = new int[cookieList.Count];
            // scan for respective neighbors and find all positions
            cookieList.Keys.CopyTo(writePositions,0);

            for(int j=0;j<writePositions.Length;j++) {
                int pos = writePositions[j];
                string doc = (string)cookieList[pos];
                int prevNonWS = Util.StringUtil.previousIndexOfAnyOtherThan(lowerJavascript,pos,WS);
                int nextNonWS = Util.StringUtil.indexOfAnyOtherThan(lowerJavascript,pos+doc.Length-1,WS);
                char prev = prevNonWS==-1 ? '\0' : lowerJavascript[prevNonWS];
                char next = nextNonWS==-1 ? '\0' : lowerJavascript[nextNonWS];
                char nextNext = (nextNonWS==-1) || nextNonWS>=(lowerJavascript.Length-1) ? '\0' : lowerJavascript[nextNonWS+1];
                if(Array.IndexOf(markers,prev)>=0&&next=='='&&nextNext!='=') {
                    int startCookie = pos;
                    int end = Util.StringUtil.unquotedIndexOfAny(lowerJavascript,pos,revMarkers,true);
                    end-=(end==-1 || lowerJavascript[end]!='}')?0:1;
                    end=end==-1?lowerJavascript.Length-1:end;
                    //overwrite the cookie write in place with a comment
                    bytes[startCookie]=(byte)'/';
                    bytes[startCookie+1]=(byte)'*';
                    bytes[end-2]=(byte)'*';
                    bytes[end-1]=(byte)'/';
                    bytes[end]=(byte)';';
                    numRemoved++;
                }//end if found marker and write in
            }

            int[] positions2 = scopeForWriteLineScripts(lowerJavascript,documents);
            if(positions2.Length>0) {
                for(int k=0;k<positions2.Length;k++) {
                    int pos = positions2[k];
                    Console.WriteLine("FOUND .cookie IN .WRITE() at INDEX #" + pos);
                    // Seven bytes, the length of ".cookie", are blanked so that the cookie
                    // reference inside a document.write string stops working.
                    for(int n=0;n<7;n++) bytes[pos+n]=(byte)' ';
                }
                numRemoved+=positions2.Length;
            }

            return numRemoved;
        }

        /// <summary>
        /// Collects ".cookie" positions inside quoted .write("...") calls. Nothing is scanned
        /// unless "&lt;script " appears within 5 characters after the first ("; that check is made
        /// only once.
        /// </summary>
        private static int[] scopeForWriteLineScripts(string script, string[] documents) {
            ArrayList positions = new ArrayList();
            int writeIndex = script.IndexOf(".write");
            int scriptQuotedOutline = writeIndex>0 ? script.IndexOf("(\"",writeIndex) : -1;
            Console.WriteLine("SCOPING...");
            int startWriteScript = scriptQuotedOutline>0 ? script.IndexOf("<script ",scriptQuotedOutline) : -1;
            if(startWriteScript>0 && startWriteScript<scriptQuotedOutline+5) {
                Console.WriteLine("GOT SCRIPT INDEX!");
                while(scriptQuotedOutline>0) {
                    int bounds = script.IndexOf("\")",scriptQuotedOutline);
                    if(bounds>0) {
                        int length = bounds-scriptQuotedOutline;
                        // The searches are bounded to the quoted argument, so a match beyond the
                        // closing ") is never returned.
                        for(int cookieIndex=script.IndexOf(".cookie",scriptQuotedOutline,length);
						    cookieIndex>0;
						    cookieIndex=script.IndexOf(".cookie",cookieIndex+1,length-(cookieIndex-scriptQuotedOutline))) {
						    positions.Add(cookieIndex);
						}// end lookin for cookies within the 'write()'
                    }//end if quoted cookies found
                    // With no closing ") the loop stops, because writeIndex becomes -1.
                    writeIndex = bounds>0 ? script.IndexOf(".write",bounds) : -1;
                    scriptQuotedOutline = writeIndex>0 ? script.IndexOf("(\"",writeIndex) : -1;
                }// end While
            }//end confirm scripting
            return (int[])positions.ToArray(Type.GetType("System.Int32"));
        }

        // gets all valid doc namings by finding token var=
        private static string[] getDocumentVariables(string script,string assignedTo) {
            StringCollection docs = new StringCollection();
            char[] WS = new char[]{' ','\t'};
            char[] markers = new char[] {'\n',';','}',')','(','{','>',',','\r' };//necessary chars before a cookie setter command
            docs.Add(assignedTo);
            for(int j=0;j<docs.Count;j++) {
                string doc = docs[j];
                int[] positions = Util.StringUtil.indexPositions(script,doc);
                foreach(int pos in positions) {
                    int prevNonWS = Util.StringUtil.previousIndexOfAnyOtherThan(script,pos,WS);
                    int nextNonWS = Util.StringUtil.indexOfAnyOtherThan(script,pos+doc.Length-1,WS);
                    int prevNoneWS = Util.StringUtil.previousIndexOfNonWhiteSpace(script,prevNonWS);
                    char prev = prevNoneWS==-1 ? '\0' : script[prevNoneWS];
                    char prevNonWSChar = prevNonWS==-1 ? '\0' : script[prevNonWS];
                    char next = nextNonWS==-1 ? '\0' : script[nextNonWS];
                    if(Array.IndexOf(markers,next)>=0&&prevNonWSChar=='=') {
                        if(Char.IsLetterOrDigit(prev)||prev=='_') {
                            int beginMarker = Util.StringUtil.previousIndexOfAny(script,prevNoneWS,markers);
                            if(beginMarker!=-1||script.StartsWith("var")) {
                                // If no boundary comes before the alias (beginMarker -1), the
                                // substring starts at 0, which is accepted only when the script
                                // begins with "var"; the "var " prefix is stripped below.
                                string var = script.Substring(beginMarker+1,prevNoneWS-beginMarker);
                                var=var.Trim();
                                var = var.StartsWith("var ") ? var.Substring(4) : var;
                                if(!docs.Contains(var)) docs.Add(var);
                            }
                        }
                    }
                }//end foreach(pos in positions)
            }
            string[] docstring = new string[docs.Count];
            docs.CopyTo(docstring,0);
            return docstring;
        }

        public static int removeAllJavaScript(ref string html) {
            string lowerHtml = html.ToLower();
            int offset = 0;
            int[] scripts = Util.StringUtil.indexPositions(lowerHtml,"<script",false);
            int numRemoved = 0;
            int removedTo = 0;
            for(int j=0;j<scripts.Length;j++) {
                // A tag inside a script already removed, e.g. in a write string, went with it.
                if(scripts[j]<removedTo) continue;
                // offset is zero or negative, so each tag position found in the original text is
                // shifted back by what has already been removed.
                int index = scripts[j]+offset;
                Console.WriteLine("script = " + index);
                Console.WriteLine(html[index+7]);
                //make sure there is white space or an end tag after the script declaration
                if(html[index+7]==' '||html[index+7]=='>') {
                    int endScriptIndex = lowerHtml.IndexOf("</script>",index+1);
                    // The +9 covers the "</script>" tag itself, so the tag and its contents are
                    // removed together.
                    int length = (endScriptIndex==-1)?0:endScriptIndex-index+9;
                    if(length>0) {
                        html = html.Remove(index,length);
                        // lowerHtml is trimmed in step with html so that later IndexOf calls stay
                        // aligned with it.
                        lowerHtml = lowerHtml.Remove(index,length);
                        removedTo = scripts[j]+length;
                        offset-=length;
                        numRemoved++;
                    }//end if script is closed
                }//end if a valid char is in the scripting tag
            }//end looping script tags

            return numRemoved;
        }
	}//end CookieProcessor
}
