/*
 * Keeps an in-memory map from each cookie text file in one directory to the cookies read from it,
 * and deletes cookies by rewriting or removing those files. A DirectoryObserver reports new,
 * updated and deleted files. refresh either reloads every file or reloads only the files that
 * changed. The delete methods call refresh(false) first, so the map matches the disk before it is
 * searched. On Windows NT platforms, hardDriveCleanup reconciles the directory with the
 * temporary-internet-files index, and the constructor and every delete method run it.
 * CACHE_PATTERN is static, so it is read from the registry once and shared by all instances.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Microsoft.Win32;

using Data;
using Util;
using WindowsOS;
using WindowsOS.FileObserver;

namespace Browsers.IE
{
	public class IECookiesWithFileWriting : Browsers.StoredCookies
	{
		protected const int INITIAL_CAPACITY=100;
		protected const string FILE_PATTERN="*.txt";
		private const string NEW_LINE="\r\n";
	
		private const string PATTERN_PATH = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\Cache\Cookies";

		/// <summary>
		/// Stays null until the first constructor runs. It then holds the registry's CachePrefix
		/// value, or "cookie:" when either the key or the value is missing.
		/// </summary>
		protected static string CACHE_PATTERN=null;
	
		protected TempInetFiles windows_cache;
		protected DirectoryObserver observer;
		/// <summary>
		/// Maps a file path (sorted key) to an ArrayList of the cookies loaded from it.
		/// SortedList.Add throws on an existing key, so a path must be removed before it is loaded
		/// again.
		/// </summary>
		protected SortedList cookies_per_file;

		public IECookiesWithFileWriting(string directory_path)
		{
			// Checked before the registry or the observer is touched, so a bad path leaves no
			// partial state.
			if (!Directory.Exists(directory_path)) throw new DirectoryNotFoundException("directory "+directory_path);

			if (CACHE_PATTERN==null)
			{
				RegistryKey masterKey = Registry.CurrentUser.OpenSubKey(PATTERN_PATH);
				string cachePrefix = (masterKey==null)?null:(string)masterKey.GetValue("CachePrefix");
				if (masterKey!=null) masterKey.Close();
				CACHE_PATTERN = (cachePrefix==null)?"cookie:":cachePrefix;
			}
			windows_cache = new TempInetFiles(CACHE_PATTERN);

			observer=new DirectoryObserver(directory_path, FILE_PATTERN);
			cookies_per_file=new SortedList(INITIAL_CAPACITY);
			
			// Cleanup runs before the first load, so files it deletes never enter the map.
			if (System.Environment.OSVersion.Platform==System.PlatformID.Win32NT) hardDriveCleanup();

			refresh(true);
		}
		
		public string getDirectoryName() { return observer.getDirectoryPath(); }
		public ClassifiedCookie[] getCookies() { return getCookies(true); }

		public void refresh() { refresh(true); }
		
		/// <summary>
		/// Returns false for null, or for a cookie that no loaded file holds. Unlike deleteAll, it
		/// does not reload afterwards; the next refresh(false) sees the rewritten file as updated
		/// and reloads it.
		/// </summary>
		public bool delete(TLSCookie cookie)
		{
			bool delete=false;
			if (cookie!=null)
			{
				refresh(false);
				delete=deleteCookie(cookie);
				
				if (System.Environment.OSVersion.Platform==System.PlatformID.Win32NT) hardDriveCleanup();
			}
		
			return delete;
		}

		public bool[] delete(TLSCookie[] cookies)
		{
			// For null input the result is a one-element array holding false, not an empty array.
			bool[] success = new bool[(cookies==null)?1:cookies.Length];
			if (cookies!=null)
			{
				refresh(false);
				success = deleteCookies(cookies);
				
				if (System.Environment.OSVersion.Platform==System.PlatformID.Win32NT) hardDriveCleanup();
			}
		
			return success;
		}
		
		/// <summary>
		/// getCookies() refreshes incrementally first. The final forced refresh rebuilds the map
		/// from the files as they stand after the rewrites and deletions.
		/// </summary>
		public int deleteAll()
		{
			int deleted=0;
			
			ClassifiedCookie[] cookies=getCookies();
			bool[] bools=deleteCookies(cookies);
			for (int i=0; i<bools.Length; i++) deleted+=(bools[i])?1:0;
			
			if (System.Environment.OSVersion.Platform==System.PlatformID.Win32NT) hardDriveCleanup();
			
			refresh(true);
			
			return deleted;
		}
		
		/** If force==true, all cookies stored in cookies_per_file are reloaded from the files!
		 * @returns whether there are new cookies inside cookies_per_file OR not
		 */
		public bool refresh(bool force)
		{
			// A forced reload always reports true, even if nothing on disk changed.
			bool hasNewCookies=force;
			ArrayList arrayCookies=null;

			DirectoryUpdate updates = null;
			// Called on the forced path too, where its result is not used.
			updates=observer.update();

			if (force)
			{		
				string[] new_files=observer.getCurrentFileNames();
				cookies_per_file.Clear();
				for (int i=0; i<new_files.Length; i++)
				{
					arrayCookies=loadFile(new_files[i]);
					cookies_per_file.Add(new_files[i], arrayCookies);
				}
			}
			else
			{
				string[] old_files=updates.getUpdated();
				string[] del_files=updates.getDeleted();
				string[] new_files=updates.getNew();
				
				// Updated files are cleared before they are reloaded because SortedList.Add
				// rejects a key that is already present.
				clearCookiesByFilename(del_files);
				clearCookiesByFilename(old_files);

				for (int i=0; i<old_files.Length; i++)
				{
					arrayCookies=loadFile(old_files[i]);
					cookies_per_file.Add(old_files[i], arrayCookies);
				}
				
				for (int i=0; i<new_files.Length; i++)
				{
					arrayCookies=loadFile(new_files[i]);
					cookies_per_file.Add(new_files[i], arrayCookies);
				}
				
				// Deletions alone also count: 0 updated, 1 deleted and 0 new gives true.
				hasNewCookies=(old_files.Length+del_files.Length+new_files.Length)>0;
			}
			
			return hasNewCookies;
		}
		
		public ClassifiedCookie[] getCookies(bool refresh)
		{
			// Only the incremental refresh is used here, so unchanged files are not read again.
			if (refresh) this.refresh(false);
		
			ArrayList arrayCookies=convertListToArray();
			ClassifiedCookie[] cookies = new ClassifiedCookie[arrayCookies.Count];
			arrayCookies.CopyTo(cookies);
			
			return cookies;
		}
		
		public bool contains(TLSCookie cookie) { return getCookieFile(cookie)!=null; }

		public override string ToString()
		{
			StringBuilder builder=new StringBuilder();
			
			object[] keySet=new object[cookies_per_file.Count];
			cookies_per_file.Keys.CopyTo(keySet,0);
			
			for (int i=0; i<keySet.Length; i++)
			{
				builder.Append((i>0)?"\n":string.Empty);
				builder.Append(keySet[i].ToString());
				builder.Append('(');
				builder.Append(cookies_per_file[keySet[i]].ToString());
				builder.Append(')');
			}
			
			return builder.ToString();
		}

		/// <summary>
		/// Scans the files in sorted key order and returns the first one whose list Contains the
		/// cookie, which compares by Equals. Returns null when no file matches.
		/// </summary>
		protected string getCookieFile(TLSCookie cookie)
		{
			string target_file_name=null;

			object[] key_set=new object[cookies_per_file.Count];
			cookies_per_file.Keys.CopyTo(key_set,0);
			
			for (int i=0; target_file_name==null && i<key_set.Length; i++)
			{
				string loaded_file_name=(string)key_set[i];
				ArrayList array_cookies=(ArrayList)cookies_per_file[loaded_file_name];
				target_file_name=(array_cookies!=null && array_cookies.Contains(cookie))?loaded_file_name:null;
			}
			
			return target_file_name;
		}
		
		protected int clearCookiesByFilename(string[] file_names)
		{
			int cookies_removed=0;
			for (int i=0; i<file_names.Length; i++)
				cookies_removed+=clearCookiesByFilename(file_names[i]);
			return cookies_removed;
		}

		/// <summary>
		/// Returns how many cookies the entry held; a name that is not in the map returns 0 and
		/// changes nothing.
		/// </summary>
		protected int clearCookiesByFilename(string file_name)
		{
			int size=0;
			
			if (cookies_per_file.ContainsKey(file_name))
			{
				ArrayList cookies=(ArrayList)cookies_per_file[file_name];
				size=cookies.Count;
				cookies_per_file.Remove(file_name);
			}

			return size;
		}

		protected ArrayList loadFile(string file_name)
		{
			ArrayList cookie_list=new ArrayList();

			IECookie[] cookies=IECookieFiles.readCookies(file_name);
			cookie_list.AddRange(cookies);
			
			return cookie_list;
		}

		/// <summary>
		/// After the removal, the remaining cookies are written back. If none remain, the file is
		/// deleted, but its now empty list stays in the map until a refresh reports the deletion.
		/// </summary>
		protected bool deleteCookie(TLSCookie cookie)
		{
			bool delete=false;
			
			if (cookie!=null)
			{
				string target_file_name = getCookieFile(cookie);
				ArrayList array_cookies=(target_file_name==null)?null:(ArrayList)cookies_per_file[target_file_name];

				if (array_cookies!=null && array_cookies.Contains(cookie))
				{
					array_cookies.Remove(cookie);
					
					if (array_cookies.Count>0)
					{
						TLSCookie[] allCookies=new TLSCookie[array_cookies.Count];
						array_cookies.CopyTo(allCookies);
						IECookieFiles.writeCookies(target_file_name, allCookies);		
					}
					else File.Delete(target_file_name);
					
					delete=true;
				}
			}
		
			return delete;
		}
		
		/// <summary>
		/// Works as a batch: all matching cookies are first removed from their lists, then each
		/// touched file is written or deleted exactly once. Three cookies from one file cause a
		/// single write.
		/// </summary>
		protected bool[] deleteCookies(TLSCookie[] cookies)
		{
			bool[] delete=new bool[(cookies==null)?1:cookies.Length];
			
			if (cookies!=null)
			{
				// ArrayList contains the names of the files that have been modified
				ArrayList modifiedFiles=new ArrayList();
				
				for (int i=0; i<cookies.Length; i++)
				{
					string target_file_name = getCookieFile(cookies[i]);
					ArrayList array_cookies=(target_file_name==null)?null:(ArrayList)cookies_per_file[target_file_name];

					// ArrayList.Remove drops only the first equal entry. A cookie given twice
					// therefore reports true the second time only if another equal entry is still
					// loaded.
					if (array_cookies!=null && array_cookies.Contains(cookies[i]))
					{
						array_cookies.Remove(cookies[i]);
						
						// Records each file only once, so the write loop below does not rewrite
						// the same file twice.
						if (!modifiedFiles.Contains(target_file_name)) modifiedFiles.Add(target_file_name);
						
						delete[i] = true;
					}
				}
				
				for (int i=0; i<modifiedFiles.Count; i++)
				{
					string target_file_name=(string)modifiedFiles[i];
					ArrayList array_cookies = (ArrayList)cookies_per_file[target_file_name];

					if (array_cookies.Count>0)
					{
						TLSCookie[] all_cookies = new TLSCookie[array_cookies.Count];
						array_cookies.CopyTo(all_cookies);
						IECookieFiles.writeCookies(target_file_name, all_cookies);		
					}
					else File.Delete(target_file_name);
				}
			}
			else delete[0]=false;
					
			return delete;
		}


		protected void hardDriveCleanup()
		{
			string[][] differences = null;
			
			string[][] cache_entries = null;
			string[] last_indexed_names=null;
			string[] last_indexed_pointers=null;
		
			string[] current_files=null;
		
			string[] orphans=null;
			string[] delinquent=null;
		
			//READING WINDOWS CACHE ENTRIES
			cache_entries = windows_cache.getEntries();
			// The entries come back as two parallel arrays: element i of names belongs to element
			// i of pointers.
			last_indexed_names = cache_entries[0];
			last_indexed_pointers = cache_entries[1];

			//READING CURRENT FILES IN THE FOLDER
			current_files=Directory.GetFiles(observer.getDirectoryPath(), FILE_PATTERN);
			
			//CALCULATING DIFFERENCES
			differences = StringUtil.getDifferences(last_indexed_pointers, current_files);
			// StringUtil.getDifferences splits the names into orphans, which are looked up in the
			// index pointers, and delinquent, which are treated as file paths.
			orphans = differences[0];
			delinquent = differences[1];
			
			//DELETING CACHE ENTRIES
			for (int i=0; i<orphans.Length; i++)
			{
				string orphan_name=orphans[i];
				// The pointer's position gives the matching entry name; a pointer that is not
				// found (-1) is skipped.
				int orphan_index = Array.IndexOf(last_indexed_pointers, orphan_name);
				if (orphan_index>=0)
				{
					string entry_name=last_indexed_names[orphan_index];
					TempInetFiles.deleteEntry(entry_name);
				}
			}

			//REMOVING FILES
			for (int i=0; i<delinquent.Length; i++)
			{
				string file_name=delinquent[i];
				// The file is dropped from the map before it is deleted, so the map never lists a
				// file removed here.
				clearCookiesByFilename(file_name);
				File.Delete(file_name);
			}
		}

		/// <summary>
		/// Concatenates every file's cookie list, in sorted key order, into one new ArrayList.
		/// </summary>
		protected ArrayList convertListToArray()
		{
			ArrayList arrayList = new ArrayList();
			
			ArrayList[] cookieArrays = new ArrayList[cookies_per_file.Count];

			object[] valueSet=new object[cookies_per_file.Count];
			cookies_per_file.Values.CopyTo(valueSet, 0);
			Array.Copy(valueSet, 0, cookieArrays, 0, valueSet.Length);
			
			for (int i=0; i<cookieArrays.Length; i++) arrayList.AddRange(cookieArrays[i]);

			return arrayList;
		}	
	
	}
}
