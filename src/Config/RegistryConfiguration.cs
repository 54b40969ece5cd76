using System.Text;
using Microsoft.Win32;

namespace Config
{
	/// <summary>
	/// RegistryConfiguration allows storing and persisting configuration information. All empty strings and null values
	/// are converted into non-persisting empty strings (not saved at all when saving)
	/// </summary>
	public class RegistryConfiguration : Configuration
	{
		/// <summary>
		/// Every group is a subkey of this path under HKEY_CURRENT_USER.
		/// </summary>
		private static string DEFAULT_PATH = "Software\\Sample Vendor\\Cookie Crusher";	// The default key to use when another one isn't supplied
		private RegistryKey registry;											// The registry interface that this object acts on
		public RegistryConfiguration()	{	this.registry = Registry.CurrentUser;	}

		/// <summary>
		/// Searches for a saved value in the form of getValue(null, name)
		/// </summary> 
		/// <returns>If the value wasn't found, then null is returned.</returns>
		public string getValue(string name)	{	return getValue(null, name);	}

		/// <summary>
		/// Retrieves a value in the registry for the key with the specified name. If the value couldn't
		/// be found, then null is returned.
		/// </summary>
		/// <returns>If the value wasn't found, then null is returned.</returns>
		public string getValue(string group, string name)
		{
			string value = null;
			RegistryKey rk = this.openRegistryKey(group);
			if(rk != null)
			{
				// The cast throws if the stored value is not a string.
				value = (string)rk.GetValue(name);
				rk.Close();
			}
			return value;
		}

		/// <summary>
		/// Returns all of the names and values of a given group of values identified by the group argument.
		/// </summary>
		/// <returns>If the category wasn't found, then null is returned.</returns>
		public string[] getGroupNames(string group)
		{
			string[] names = null;
			RegistryKey rk = this.openRegistryKey(group);
			if(rk != null)
			{
				names = rk.GetValueNames();
				rk.Close();
			}
			return names;
		}
	
		/// <summary>
		/// Returns all of the values of the given group. Each object is a string.
		/// </summary>
		/// <returns>If the category wasn't found, then null is returned.</returns>
		public string[] getGroupValues(string group)
		{
			string[] keys = getGroupNames(group);
			// Throws when the group does not exist, since getGroupNames then returns null.
			string[] values = new string[keys.Length];
			if(keys.Length > 0)
			{
				RegistryKey rk = this.openRegistryKey(group);
				for(int i = 0; i < keys.Length; i++)
					values[i] = (string)rk.GetValue(keys[i]);
				rk.Close();
			}
			return values;
		}

		/// <summary>
		/// Stores a value in the registry under the supplied arguments. With no category specified.
		/// </summary>
		public void setValue(string name, string val)	{	this.setValue(null, name, val);	}

		/// <summary>
		/// Stores a value in the registry under the supplied arguments.
		/// </summary>
		public void setValue(string group, string name, string val)
		{
			// Empty or null values are deleted rather than stored, so reading them back gives
			// null.
			if(val == null || val.Length == 0)
				this.deleteValue(group, name);
			else
			{
				RegistryKey rk = this.openRegistryKey(group);
				rk.SetValue(name, val);
				rk.Close();
			}
		}

		/// <summary>
		/// Stores an array of values to the registry as a category. If you repeatadly use this to the same category, then its contents are replaced.
		/// Beware that this method deletes the category in the registry.
		/// </summary>
		public void setGroupValues(string group, string[] values)
		{
			// Deleting first means entries left over from a longer earlier array do not remain.
			this.deleteKey(group);
			if(values != null && values.Length > 0)
			{
				RegistryKey rk = this.openRegistryKey(group);
				
				for(int i = 0; i < values.Length; i++)
					rk.SetValue(i.ToString(), values[i]);
				rk.Close();
			}
		}

		/// <summary>
		/// Deletes a value under the default path
		/// </summary>
		public void deleteValue(string name)	{	this.deleteValue(null, name);	}

		/// <summary>
		/// Deletes a value from the registry for the key with the specified name. If the value couldn't
		/// be found, then nothing happens.
		/// </summary>
		public void deleteValue(string key, string name)
		{
			RegistryKey rk = this.openRegistryKey(key);
			// The false argument makes a missing value a no-op instead of an exception.
			rk.DeleteValue(name, false);
			rk.Close();
		}

		/// <summary>
		/// Deletes a specified group from the registry
		/// </summary>
		public void deleteKey(string key)
		{
			RegistryKey rk = this.openRegistryKey(null);
			// Fails if the group still has subkeys; a missing group is ignored.
			rk.DeleteSubKey(key, false);
			rk.Close();
		}

		/// <summary>
		/// Returns a writeable RegistryKey, creating it if it didn't exist.
		/// </summary>
		private RegistryKey openRegistryKey(string group)
		{
			string path = null;
			if(group == null)
				path = RegistryConfiguration.DEFAULT_PATH;
			else
			{
				StringBuilder sb = new StringBuilder(RegistryConfiguration.DEFAULT_PATH);
				sb.Append("\\");
				sb.Append(group);
				path = sb.ToString();
			}
			// CreateSubKey opens for writing and creates the key if absent, so even reads create
			// the key path.
			return this.registry.CreateSubKey(path);
		}
	}
}
