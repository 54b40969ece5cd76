using System.Threading;

namespace Util.Threading
{
	/// <summary>
	/// This class functions much like a typical semaphore.  The user initializes
	/// the class with the starting value for the soft resource and the class 
	/// controls access to a shared resource allowing access and waiting according
	/// to the available soft resources.
	/// </summary>
	public class Semaphore
	{
		public Semaphore(int count)
		{
			Count = count;
		}

		public void ObtainResource()
		{
			// The wait loop rechecks Count after each wake-up, and each release wakes one waiter.
			lock(this) 
			{
				while(Count == 0) Monitor.Wait(this); 
				Count--;
			}
		}

		public void ReleaseResource()
		{
			lock(this) 
			{
				Count++; 
				Monitor.Pulse(this);
			}
		}

		int Count;
	}
}
