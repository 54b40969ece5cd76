namespace Config
{
	/// <summary>
	/// defines behaviours for all valid configuration implementations. 
	/// </summary>
	public interface Configuration
	{
		/// <summary>
		/// obtain the constant value to key..</summary>
		/// <param name="key">a constant's name..</param>
		/// <returns>the constant value to the key..</returns>
		string getValue(string key);

		/// <summary>
		/// obtain the value to key from a constant group.
		/// </summary>
		/// <param name="group">the constant group..</param>
		/// <param name="key">a constant's name within the group.</param>
		/// <returns>the constant value to the key in group.</returns>
		string getValue(string group, string key);

		/// <summary>
		/// set the constant value to key.
		/// </summary>
		/// <param name="key">a constant's name..</param>
		/// <param name="val">the constant's the new value..</param>
		void setValue(string key, string val);


		/// <summary>
		/// set value to key in group.
		/// </summary>
		/// <param name="group">the group name.</param>
		/// <param name="key">a constant's name in the group.</param>
		/// <param name="val">the constant's new value.</param>
		void setValue(string group, string key, string val);

		/// <summary>
		/// set the constant values in the name's group.
		/// </summary>
		/// <param name="group">group name.</param>
		/// <param name="values">the corresponding new values.</param>
		void setGroupValues(string group, string[] values);

		/// <summary>
		/// delete the constant value associated to key.
		/// </summary>
		/// <param name="key">a constant's name..</param>
		void deleteValue(string key);

		/// <summary>
		/// delete the constant value associated to name in the group key.
		/// </summary>
		/// <param name="key">group name.</param>
		/// <param name="name">a constant's name in the group.</param>
		void deleteValue(string key, string name);

		/// <summary>
		/// delete a constant group.
		/// </summary>
		/// <param name="group">the group name.</param>
		void deleteKey(string group);

		/// <summary>
		/// obtain all the keys in the group.
		/// </summary>
		/// <param name="group">the group name.</param>
		/// <returns>all the keys in the group.</returns>
		string[] getGroupNames(string group);

		/// <summary>
		/// obtain all the names in the group.
		/// </summary>
		/// <param name="group">the group.</param>
		/// <returns>all the names in the group.</returns>
		string[] getGroupValues(string group);
	}
}
