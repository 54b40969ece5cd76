#define DEBUG

using System;
using System.IO;
using Util;

namespace WindowsOS.FileObserver
{
	/// <summary>
	/// Represents a directory and provides convenient methods
	/// to track the changes to it.
	/// 
	/// NOTE:  not thread-safe
	/// </summary>
	public class DirectoryObserver
	{
		//
		// The directory represented
		private string directory_path;

		//
		// The default pattern to restrict searches 
		protected static string DEFAULT_PATTERN = "*";
		/// <summary>
		/// Never null after construction; a null pattern falls back to "*".
		/// </summary>
		private string pattern;

		//
		// The current files in this directory
		private string[] current;

		//
		// The last time files were updated
		private DateTime last_updated;


		/// <summary>
		/// Creates a DirectoryObserver on the path given
		/// </summary>
        /// <param name="directory_path">path</param>
		public DirectoryObserver(string directory_path) : this(directory_path, DEFAULT_PATTERN) 
		{

		}
		

		/// <summary>
		/// Creates a DirectoryObserver on the path given that will only
		/// return files matching *pattern*
		/// </summary>
        /// <param name="directory_path">path</param>
        /// <param name="pattern">pattern to restrict searches on</param>
		public DirectoryObserver(string directory_path, string pattern) 
		{
			this.directory_path = directory_path;
			this.pattern = (pattern == null ? "*" : pattern);

			// Stays null when the directory is missing at construction. update() then treats the
			// previous listing as empty.
			current = (Directory.Exists(this.directory_path) ? Directory.GetFiles(this.directory_path, this.pattern) : null);
			this.last_updated = DateTime.Now;			
			// Sorting with the default string comparison is required. update() merges old and new
			// listings by walking both in CompareTo order.
			if(current != null)
				Array.Sort(current);
		}


		/// <summary>
		/// Returns whether the directory exists now
		/// </summary>
		public bool directoryExists() 
		{
			return Directory.Exists(this.directory_path);
		}
		
        //---------------------------------
        //
        //    ACCESSOR METHODS
        //

		/// <summary>
		/// Get the directory path of this observer
		/// </summary>
		public string getDirectoryPath() 
		{
			return this.directory_path;
		}


		/// <summary>
		/// Returns the last time files in the directory were updated
		/// </summary>
		/// <returns>last time this directory was updated</returns>
		public DateTime getLastUpdateTime() 
		{
			return this.last_updated;
		}


		/// <summary>
		/// Returns an array of the current filenames
		/// </summary>
		public string[] getCurrentFileNames() 
		{
			return this.current;
		}


		/// <summary>
		/// Updates the files in this directory, classifying all
		/// files loaded into this directory at creation or the last
		/// update as either: new, deleted, changed, or the same.
		/// 
		/// If the directory appears or DNE, associated files will be
		/// labeled as new or deleted respectively.
		/// 
		/// </summary>
		/// <returns>update containing all new/deleted/updated files+directories
		/// since the last call to update</returns>
		public DirectoryUpdate update() 
		{
			//
			// get the current time
			DateTime now;
			DirectoryUpdate update = null;

			// Substituting an empty array means a directory that appears after construction
			// reports every file as new.
			string[] old_files = (current != null ? current : new string[0]);
			string[] new_files = null;

			// This time becomes both this update's end and the next update's start, so consecutive
			// updates tile without gaps.
			now = DateTime.Now;
			update = new DirectoryUpdate(last_updated, now);

			//
			// if the directory exists now:
			if(Directory.Exists(directory_path)) 
			{
				//
				// counters we are using
				int old_i = 0;
			
				new_files = Directory.GetFiles(directory_path, pattern);
				// Must use the same ordering as the stored listing, or the merge misclassifies
				// files as new and deleted.
				Array.Sort(new_files);

				//
				// iterate through the new files
				for(int new_i = 0; new_i < new_files.Length; new_i++) 
				{
					//--------------------------
					// HANDLE DELETED FILES:  
					//		if old_files[old_i] is < new_file[new_i] then the old file
					//		does not exist anymore (since the list is sorted)
					while((old_i < old_files.Length) && (old_files[old_i].CompareTo(new_files[new_i]) < 0)) 
					{
						// Any old name sorting before the current new name has no match left in
						// the new listing, so it is reported deleted.
						update.addDeleted(old_files[old_i++]);
					}


					//------------------------------
					// HANDLE FILES THAT STAYED:  
					//	if they are update classify as such.  otherwise it
					//	stayed!
					if(old_i < old_files.Length) 
					{										
						if(old_files[old_i].Equals(new_files[new_i]))
						{
							//
							// if the file is more recent than the last update, classify as updated
							String new_f = new_files[new_i];
							// A file counts as updated only if it was written after the previous
							// update time. A write in the same instant as last_updated counts as
							// untouched.
							if(File.GetLastWriteTime(new_f).CompareTo(last_updated) > 0)
								update.addUpdated(new_files[new_i]);
							else
								update.addUntouched(new_files[new_i]);
							old_i++;
						}
						else 
						{
							// The old name sorts after this one, so this file was not present
							// before. old_i is not advanced.
							update.addNew(new_files[new_i]);
						}
					}
					else 
					{						
						update.addNew(new_files[new_i]);						
					}
				}	
			
				//
				// Go through the leftover files in the old array and add them to the deleted list
				// Note here that old_i is not 0 anymore!
				while(old_i < old_files.Length) 
				{				
					update.addDeleted(old_files[old_i++]);
				}
			}
			//
			// else the directory doesn't exist (anymore): all known files are deleted
			//
			else 
			{
				if(old_files != null)
				{
					for(int i = 0; i < old_files.Length; i++) 
					{					
						// Reads from current, not old_files. This loop runs only when current was
						// non-null, because old_files is otherwise empty.
						update.addDeleted(current[i]);
						
					}
				}
			}

			//
			// update the current time (NOTE: old time was cached in the beginning of this method)
			last_updated = now;

			//
			// update the cache
			current = new_files;

			return update;
		}

        //--------------------------
        //
        // ToString
        //

		/// <summary>
		/// Returns a simple string representation of the DirectoryObserver
		/// </summary>
		/// <returns>string rep</returns>
		public override string ToString() 
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("Directory: ");
			sb.Append(this.directory_path);

			// The pattern is shown only when it differs from "*". A null pattern was already
			// replaced by "*" in the constructor.
			if(!pattern.Equals(DEFAULT_PATTERN)) 
			{
				sb.Append(" (pattern: ");
				sb.Append(pattern);
				sb.Append(')');
			}

			sb.Append("   Last Updated: ");
			sb.Append(this.last_updated);
			sb.Append("   Number of files: ");
			sb.Append(this.current == null ? 0 : this.current.Length);

			return sb.ToString();
		}


	}
}
