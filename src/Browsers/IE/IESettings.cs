/*
 * Builds the list of Internet Explorer connections. The LAN connection always comes first,
 * followed by one connection for each value name under the dial-up registry key that is left after
 * StringUtil.getDifferences compares the names against IEConstants.DIALUP_FILTERS. Each connection
 * is marked active unless its exact name is in the exclusion list given to the constructor, and
 * setProxy changes only the active ones.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Win32;
using Util;


namespace Browsers.IE
{
	public class IESettings : IBrowser
	{
		private IEConnection[] connections;
		private string[] excluded_connections;

		public IEConnection[] Connections
		{
			get { return connections; }
		}

		public IESettings(string[] excluded_connections)
		{

			// A null or empty list becomes an empty array, so isActive can loop without a null
			// check.
			this.excluded_connections=(excluded_connections!=null && excluded_connections.Length>0)? excluded_connections : new string[0];

			initializeConnections();
		}

		public void setProxy(string address, int port)
		{
			for (int i=0; connections!=null && i<connections.Length; i++) if (connections[i].isActive())
				connections[i].setProxy(address, port);
		}

		private void initializeConnections()
		{
			try
			{
				RegistryKey dialupKey=Registry.CurrentUser.OpenSubKey(IEConstants.DIALUP_KEY, false);
				StringCollection dialupNames=new StringCollection();
				
				// If the key is missing, OpenSubKey returns null and this call throws. The catch
				// then leaves connections null, which setProxy and getConnections treat as having
				// no connections.
				string[] masterList=dialupKey.GetValueNames();
				string[][] difference = StringUtil.getDifferences(masterList, IEConstants.DIALUP_FILTERS);
				
				dialupNames.AddRange(difference[0]);
				
				dialupKey.Close();
				
				// The extra slot holds the LAN connection at index 0.
				connections=new IEConnection[dialupNames.Count+1];
				connections[0]=new IEConnection(IEConnection.LAN_CONNECTION_NAME, isActive(IEConnection.LAN_CONNECTION_NAME));
				for (int i=0; i<dialupNames.Count; i++)
				{
					connections[i+1]=new IEConnection(dialupNames[i], isActive(dialupNames[i]));
				}
			}
			catch (Exception)
			{
				connections=null;
				excluded_connections=null;
			}
		}
		
		public IEConnection[] getConnections(bool active)
		{
			// Returns null when initialization failed; otherwise returns a new array holding the
			// connections whose active flag equals the argument.
			if (Connections==null) return null;
			else
			{
				IEConnection[] connections = Connections;
				
				ArrayList target_connections = new ArrayList();
				for (int i=0; i<connections.Length; i++)
					if (connections[i].isActive()==active) target_connections.Add(connections[i]);

				IEConnection[] returned_connections = new IEConnection[target_connections.Count];
				target_connections.CopyTo(returned_connections);
				return returned_connections;
			}
		}
		
		/** cycles through the excluded_connections array (indicated by the user), and matches with the parameter
		 *name. If the name is on the list, returns false, else true;
		 *@param name to check if it's on the excluded array
		 *@returns true is NOT included, false if included
		 */
		private bool isActive(string name)
		{
			// Comparison uses exact, case-sensitive Equals.
			bool active=true;
	
			for (int i=0; i<excluded_connections.Length; i++) if (name.Equals(excluded_connections[i]))
			{
				active=false;
				break;
			}
			
			return active;
		}
	}
}
