using System;
using System.Reflection;

namespace Util
{
	/// <summary>
	/// A utility class that allows manipulation of objects for simplifying repeated processes.
	/// </summary>
	public class ReflectionUtil
	{
		/// <summary>
		/// Returns the values of each of the objects inside an object[] specified by the property name.
		/// </summary>
		/// <exception cref="System.ArgumentException">Thrown if the index is invalid or if the named property doesn't exist.</exception>
		public static Array getPropertyValues(object[] o, string propertyName)	{	return getPropertyValues(o, propertyName, null);	}

		/// <summary>
		/// Returns the values of each of the objects inside an object[] specified by the property name.
		/// </summary>
		/// <exception cref="System.ArgumentException">Thrown if the index is invalid or if the named property doesn't exist.</exception>
		public static Array getPropertyValues(object[] o, string propertyName, object[] indexes)
		{
			Array a;
			// The element type of the array, not of each item, decides the property to look up, so
			// it must exist on the declared element type.
			Type t = o.GetType().GetElementType();
			PropertyInfo pi = t.GetProperty(propertyName);	
			if(pi == null)
			{
				string s = "A property by the name " + propertyName + " couldn't be found in Type " + t.FullName;
				throw new ArgumentException(s);
			}
			a = getPropertyValues(o, pi, indexes);
			return a;
		}

		/// <summary>
		/// Returns the values of each of the objects inside an object[] specified by the PropertyInfo.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">Thrown when the PropertyInfo was null</exception>
		/// <exception cref="System.ArgumentException">Thrown if the index is invalid.</exception>
		public static Array getPropertyValues(object[] o, PropertyInfo propInfo)	{	return getPropertyValues(o, propInfo, null);	}

		/// <summary>
		/// Returns the values of each of the objects inside an object[] specified by the PropertyInfo.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">Thrown when the PropertyInfo was null</exception>
		/// <exception cref="System.ArgumentException">Thrown if the index is invalid.</exception>
		public static Array getPropertyValues(object[] o, PropertyInfo propInfo, object[] indexes)
		{
			if(propInfo == null)
				throw new ArgumentNullException("propInfo", "PropertyInfo was null");
			Type t = propInfo.PropertyType;
			// A null array yields an empty array of the property's type instead of throwing.
			Array properties = Array.CreateInstance(t, o == null ? 0 : o.Length);
			for(int i = 0; i < properties.Length; i++)
			{
				object current = o[i];
				// Null items produce null entries instead of throwing.
				object value = current != null ? propInfo.GetValue(current, indexes) : null;
				properties.SetValue(value, i);
			}
			return properties;
		}

		/// <summary>
		/// Returns the values of each of the objects inside an object[] specified by the method name.
		/// </summary>
		/// <exception cref="System.ArgumentException">Thrown if the named method couldn't be discovered.</exception>
		public static Array getMethodValues(object[] o, string methodName)	{	return getMethodValues(o, methodName, null);	}

		/// <summary>
		/// Returns the values of each of the objects inside an object[] specified by the method name.
		/// </summary>
		/// <exception cref="System.ArgumentException">Thrown if the named method couldn't be discovered.</exception>
		public static Array getMethodValues(object[] o, string methodName, object[] parameters)
		{
			Array a;
			Type t = o.GetType().GetElementType();
			Type[] args;
            MethodInfo mi;
			try
			{
				// Each parameter's runtime type is found by calling GetType on it through this
				// same helper, so the method is matched on exact runtime types; a null parameter
				// fails here.
				args = parameters != null ? (Type[])getMethodValues(parameters, "GetType") : null;
			}
			catch(Exception ex)
			{	
				string s = "Error getting parameter's types";
				throw new ArgumentException(s, ex);
			}
			// With no parameters only a parameterless overload matches.
			mi = parameters != null ? t.GetMethod(methodName, args) : t.GetMethod(methodName, new Type[]{});
			if(mi == null)
			{
				string s = "A method by the name " + methodName + " couldn't be found in Type " + t.FullName;
				throw new ArgumentException(s);
			}
            a = getMethodValues(o, mi, parameters);
			return a;
		}

		/// <summary>
		/// Returns the values of each of the objects inside an object[] specified by the MethodInfo.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">Thrown when the MethodInfo was null</exception>
		/// <exception cref="System.ArgumentException">Thrown if invalid arguments were provided.</exception>
		public static Array getMethodValues(object[] o, MethodInfo methodInfo)	{	return getMethodValues(o, methodInfo, null);	}

		/// <summary>
		/// Returns the values of each of the objects inside an object[] specified by the MethodInfo.
		/// </summary>
		/// <exception cref="System.ArgumentNullException">Thrown when the MethodInfo was null</exception>
		/// <exception cref="System.ArgumentException">Thrown if invalid arguments were provided.</exception>
		public static Array getMethodValues(object[] o, MethodInfo methodInfo, object[] parameters)
		{
			if(methodInfo == null)
				throw new ArgumentNullException("methodInfo", "MethodInfo was null");
			Array values;
			Type t = methodInfo.ReturnType;
			// The result array is typed by the return type; a void method gets an array of nulls.
			values = Array.CreateInstance(t == typeof(void) ? typeof(object) : t, o == null ? 0 : o.Length);
			for(int i = 0; i < values.Length; i++)
			{
				object current = o[i];
				// Null targets are skipped for instance methods, but a static method is still
				// invoked once per element, null or not.
				object value = !(current == null && !methodInfo.IsStatic) ? methodInfo.Invoke(current, parameters) : null;
				values.SetValue(value, i);
			}
			return values;
		}
	}
}
