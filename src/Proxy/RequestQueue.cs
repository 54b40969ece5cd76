using System;
using System.Threading;
using System.Collections;

namespace Proxy
{
	/// <summary>
	/// Manages all worker threads that are servicing connected sockets to download content
	/// effeciently with no more then N threads.
	/// </summary>
	public class RequestQueue : System.IDisposable
	{
		protected const int DEFAULT_DELAY = 5;		// the default amount of delay to wait while cleaning up

		private ArrayList queue;					// all ServiceRequest objects
		private Thread thread;						// the running thread that empties old requests
		private int delay;							// amount of time to delay per iteration/cleanup
		/// <summary>
		/// Guards the list and the counters changed with it; the counters are read without it.
		/// </summary>
		private Mutex queue_mutex;					// synchronizes all queue functions -- should be anywhere that
													// mods the queue
		private int queuedCount;					// all of the requests that were queued for download
		private int processedCount;					// all of the requests that were handled in the run method
		private int finishedCount;					// all of the requests that finished downloading
		private int errorCount;						// all of the requests that finished downloading with errors of any sort

		/// <summary> Gets the current size of this RequestQueue. </summary>
		public int CurrentSize {	get{ return queue.Count;}	}
		/// <summary> Gets the overhead delay in ms that this object uses to cleanup dead threads and objects in this object. </summary>
		public int Delay	{	get{return delay;} set{ delay = Math.Max(0, value); }		}
		/// <summary> Gets whether or not the queue cleaning process is running or suspended. May or may not be true if ServiceRequest objects are still running. </summary>
		public bool Started	{	get{return thread != null;} }
		/// <summary> Gets whether or not the queue cleaning process has completed all of the ServiceRequests(). If true, then the object isn't still downloading. </summary>
		public bool Stopped	{	get{return Started && (thread.ThreadState & ThreadState.Stopped) > 0;}	}
		/// <summary> Gets whether or not the queue cleaning process has been temporarily suspended. May or may not be true of ServiceRequest objects were running. </summary>
		public bool Suspended	{	get {return Started ? (thread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) > 0 : false;	}	}
		/// <summary> Gets the number of objects that were added to this queue via the Add() method, regardless of the current processed size. </summary>
		public int QueuedCount	{	get{ return queuedCount;}		}
		/// <summary> Gets the number of objects that were processed regardless of their running state. Only finished downloads that didn't have errors
		/// are also added to this count. </summary>
		public int ProcessedCount	{	get{ return processedCount;}		}
		/// <summary> Gets the number of objects that were processed and finished regardless of the state of their errors. This property is a subset of ProcessedCount. </summary>
		public int FinishedCount {	get{ return finishedCount;}		}
		/// <summary> Gets the number of objects that were serviced and finished, but with some sort of error. This property is a subset of FinishedCount. </summary>
		public int ErrorCount	{	get{ return errorCount;}		}

		/// <summary>
		/// Constructor. Creates a default RequestQueue.
		/// </summary>
		public RequestQueue()
		{
			queue = new ArrayList();
			queue_mutex = new Mutex(false);
			thread = null;
			Delay = DEFAULT_DELAY;
			// finishedCount is left at its default of zero.
			queuedCount = 0;
			processedCount = 0;
			errorCount = 0;
		}

		/// <summary>
		/// Stops this object and empties all ServiceRequests in it.
		/// </summary>
		public void Dispose()
		{
			if(Started)
			{
				// A suspended thread cannot be aborted, so it is resumed first.
				resume();
				ThreadState kill = ThreadState.Unstarted | ThreadState.Stopped;
				// Only true when neither Unstarted nor Stopped is set.
				if((thread.ThreadState & (kill)) == ThreadState.Running)
					thread.Abort();
			}
			empty();
		}

		/// <summary>
		/// Returns all of the ServiceRequest objects in an array in the order that they were added.
		/// </summary>
		public ServiceHttpRequest[] getRequests()
		{
			queue_mutex.WaitOne();
			ServiceHttpRequest[] sr = new ServiceHttpRequest[queue.Count];
			queue.CopyTo(sr);
			queue_mutex.ReleaseMutex();
			return sr;
		}

		/// <summary>
		/// Adds a request to this object's queue.
		/// </summary>
		public void add(ServiceHttpRequest sr)
		{	
			// Under queue_mutex, so it never changes the list while the cleanup thread sweeps it.
			queue_mutex.WaitOne();
			queue.Add(sr);		
			queuedCount++;
			queue_mutex.ReleaseMutex();
		}

		/// <summary>
		/// Starts the queue clean-out process
		/// </summary><returns>Returns true if the thread was created and started, false otherwise.</returns>
		public bool start()
		{
			bool b = false;
			if(!this.Started)
			{
				thread = new Thread(new ThreadStart(this.run));
				thread.Start();
				b = true;
			}
			return b;
		}

		/// <summary>
		/// Suspends the queue-cleaning thread for the requests, and stops the operations of any API that needs to use the queue. Use this method
		/// when a queue needs to freeze progress on all downloads.
		/// </summary>
		/// <returns>Returns true if the queue was just suspended.</returns>
		public bool suspend()
		{
			bool b = false;
			if(Started && !Stopped && !Suspended)
			{
				queue_mutex.WaitOne();
				// Suspended while holding queue_mutex, which guarantees the cleanup thread is not
				// mid-sweep holding it.
				thread.Suspend();
				b = true;
				queue_mutex.ReleaseMutex();
			}
			return b;
		}

		/// <summary>
		/// Resumes a suspended queue of requests from a suspend call. 
		/// </summary><returns>Returns true if the queue was resumed, false otherwise.</returns>
		public bool resume()
		{
			bool b = false;
			if(Started && Suspended)
			{
				thread.Resume();
				b = true;
			}
			return b;
		}

		/// <summary> Clears all of the files and leisurely aborts them until they finish their current service and die. </summary>
		public void empty()
		{
			queue_mutex.WaitOne();
			ServiceHttpRequest[] sr = new ServiceHttpRequest[queue.Count];
			queue.CopyTo(sr);
			// Requests are removed under the lock but disposed outside it, so a slow Dispose does
			// not stall the cleanup thread.
			queue.RemoveRange(0, sr.Length);
			queue_mutex.ReleaseMutex();
			for(int i = 0; i < sr.Length; i++)
			{
				ServiceHttpRequest r = sr[i];
				if(!r.Completed)
				{
					if(!r.Disposed) r.Dispose();
				}
			}
		}

		/// <summary> Returns a string representation of this RequestQueue. </summary> 
		public override string ToString()	{	return this.queue.Count.ToString();	}

		/// <summary> Main running thread that cleans up any finished objects. </summary>
		private void run()
		{
			while(true){
			try
			{
				int index = 0;
				queue_mutex.WaitOne();
				while(index < queue.Count)
				{
					ServiceHttpRequest http = (ServiceHttpRequest)queue[index];
					// Completed requests count as finished; disconnected ones are disposed and
					// counted only as processed.
					if(http.Completed)
					{
						queue.RemoveAt(index);
						this.processedCount++;
						finishedCount++;
						if(http.HadErrors)
							errorCount++;
					}
					else if(!http.Connected && !http.Disposed)	// no more data, unusual, but possible
					{
						http.Dispose();
						queue.RemoveAt(index);
						this.processedCount++;
					}
					else
						index++;
				}
			}
			catch(Exception){}	// typically deals with concurrentmodificationexception
			finally
			{
				// Released in finally so an exception mid-sweep never leaves the queue locked.
				queue_mutex.ReleaseMutex();
				Thread.Sleep(delay);
			}
			}
		}	
	}
}
