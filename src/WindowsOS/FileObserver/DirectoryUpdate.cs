using System;
using System.Collections.Specialized;
using System.Text;
using Util;

namespace WindowsOS.FileObserver 
{
	/// <summary>
	/// Represents a collection of 'events' that took place
	/// during some timespan on a DirectoryObserver
	/// 
	/// </summary>
	public class DirectoryUpdate
	{
		//
		// The storage lists
		private StringCollection updated, deleted, created, same;

		// The timespan over which these events took place
		private DateTime start_time, end_time;
		
        //--------------------
        //
        //  PROPERTIES
        //
        
        public string[] New  {
            // Each property returns a fresh conversion of the list on every read, so callers do
            // not hold the live collection.
            get { return ListUtil.listToStringArray(created); }
        }

        public string[] Updated {
            get { return ListUtil.listToStringArray(updated); }
        }

        public string[] Deleted {
            get { return ListUtil.listToStringArray(deleted); }
        }

        public string[] Untouched {
            get { return ListUtil.listToStringArray(same); }
        }
        

		/// <summary>
		/// Basic Constructor
		/// </summary>
		public DirectoryUpdate(DateTime start_time, DateTime end_time) 
		{
			this.start_time = start_time;
			this.end_time = end_time;

			this.updated = new StringCollection();
			this.deleted = new StringCollection();
			this.created = new StringCollection();
			this.same = new StringCollection();
		}


        //-----------------------
        //
        // ACCESSOR METHODS
        //
        
		/// <summary>
		/// Get the timespan:  beginning
		/// </summary>
		public DateTime getFromTime() 
		{
			return this.start_time;
		}

		/// <summary>
		/// Get the timespan:  ending
		/// </summary>
		public DateTime getEndTime() 
		{
			return this.end_time;
		}


		/// <summary>
		/// Return the timespan over which these events took place
		/// TimeSpan = endtime - starttime
		/// </summary>
		public TimeSpan getTimeSpan() 
		{
			// This is negative if the end time given to the constructor precedes the start time.
			return end_time.Subtract(start_time);
		}


		/// <summary>
		/// Gets the updated items (data is left intact)
		/// </summary>
		/// <returns>
		/// List of: updated
		/// </returns>
		public string[] getUpdated() 
		{
			return ListUtil.listToStringArray(this.updated);
		}


		/// <summary>
		/// Returns the deleted items (data is left intact)
		/// </summary>
		/// <returns>
		/// List of: deleted
		/// </returns>
		public string[] getDeleted() 
		{
			return ListUtil.listToStringArray(this.deleted);			
		}


		/// <summary>
		/// Returns the new items, (data is left intact)
		/// </summary>
		/// <returns>
		/// List of: new items
		/// </returns>
		public string[] getNew() 
		{
			return ListUtil.listToStringArray(this.created);			
		}


		/// <summary>
		/// Returns the un-touched items, (data is left intact)
		/// </summary>
		/// <returns>
		/// List of: untouched items
		/// </returns>
		public string[] getUntouched() 
		{
			return ListUtil.listToStringArray(this.same);
		}


		/// <summary>
		/// Adds the given item to the updated list
		/// </summary>
		public void addUpdated(string s) 
		{
			updated.Add(s);
		}


		/// <summary>
		/// Adds the given item to the deleted list
		/// </summary>
		public void addDeleted(string s) 
		{
			deleted.Add(s);
		}


		/// <summary>
		/// Adds the given item to the new list
		/// </summary>
		public void addNew(string s) 
		{
			created.Add(s);
		}
		

		/// <summary>
		/// Adds the given item to the same list
		/// </summary>
		public void addUntouched(string s) 
		{
			same.Add(s);
		}

		//
		// overloaded to take an array
		public void addUpdated(string[] s) 
		{
			// AddRange copies the array elements into the collection. A null array throws
			// ArgumentNullException.
			updated.AddRange(s);
		}
		public void addDeleted(string[] s) 
		{
			deleted.AddRange(s);
		}
		public void addNew(string[] s) 
		{
			created.AddRange(s);
		}
		public void addUntouched(string[] s) 
		{
			same.AddRange(s);
		}


        //-----------------
        // ToString()
        //
        
		/// <summary>
		/// Returns a simple string representation of the DirectoryUpdate
		/// </summary>
		/// <returns>string rep</returns>
		public override string ToString() 
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("TimeSpan: ");
			sb.Append(this.start_time);
			sb.Append("  to  ");
			sb.Append(this.end_time);
			sb.Append("   Updated: ");
			sb.Append(this.updated.Count);
			sb.Append("  Deleted: ");
			sb.Append(this.deleted.Count);
			sb.Append("  New: ");
			sb.Append(this.created.Count);
			sb.Append("  Untouched: ");
			sb.Append(this.same.Count);


			return sb.ToString();
		}


	}
}
