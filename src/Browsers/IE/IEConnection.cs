/*
 * Reads and rewrites a named connection's proxy settings in the current user's registry, either as
 * the LAN string value or inside a dial-up entry's binary value. setProxy is the only writer. It
 * reads the existing proxy string and passes it to buildProxyRegistryString, which puts an http
 * entry first when a port is given and then keeps any https, ftp, gopher and socks entries that
 * getProxy parses back out. activateConnection and disableConnection set the active flag and then
 * call setProxy, and a failed dial-up rewrite clears that flag again.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;
using Util;

namespace Browsers.IE
{
	public class IEConnection
	{
		/// <summary>
		/// Offset of the byte in the dial-up value that setProxy sets to DIALUP_PROXYDISABLED_FLAG
		/// or DIALUP_PROXYENABLED_FLAG.
		/// </summary>
		private const byte DIALUP_PROXYENABLED_POSITION = 0x08;
		private const byte DIALUP_PROXYDISABLED_FLAG = 1;
		private const byte DIALUP_PROXYENABLED_FLAG = 3;
		private string name;
		private bool dialup_connection;
		private bool active_connection;

		/// <summary>
		/// The order must match PROXY_TYPE, because each member's numeric value indexes both that
		/// array and proxy_list.
		/// </summary>
		private enum ProxyTypeIndex
		{
			HTTP,
			HTTPS,
			FTP,
			GOPHER,
			SOCKS
		}

		public const string LAN_CONNECTION_NAME = "LAN Connection";
		private static char PROXY_DELIMITER = ';';
		private static char ADDRESS_DELIMITER = ':';

		private const string REGISTRY_LAN_PROXYDATA = "ProxyServer";
		private const string REGISTRY_LAN_PROXYENABLED = "ProxyEnable";
		private static string[] PROXY_TYPE = {"http=", "https=", "ftp=", "gopher=", "socks="};

		private const char SEPERATOR = ';';

		private const int DIALUP_TOTALSIZE_POSITION = 0x00;
		/// <summary>
		/// The proxy text length is held in this one byte, so rebuilt text longer than 255 bytes
		/// makes Convert.ToByte throw, and the catch in setProxy then marks the connection
		/// inactive.
		/// </summary>
		private const int DIALUP_PROXYDATASIZE_POSITION = 0x0C;
		private const int DIALUP_PROXYDATA_POSITION = 0x10;

		private string[] AOL_NAMES = new string[] {"America Online", "AOL"};//This is the preceding phrase
		private const string AOL_MASKED_NAME = "The Internet (1)";//This is where the proxy is actually stored

		public IEConnection(string name, bool active_connection)
		{
			this.name = name;
			this.active_connection = active_connection;
			// Any name other than the LAN constant is treated as a dial-up entry whose binary
			// value is stored under that name.
			dialup_connection = !name.Equals(LAN_CONNECTION_NAME);
		}


		public bool isActive()
		{
			return active_connection;
		}

		public void activateConnection(string address, int port)
		{
			this.active_connection = true;
			this.setProxy(address, port);
		}

		public void disableConnection()
		{
			this.active_connection = false;
			// A port of -1 adds no http entry, so only the stored entries for other protocols
			// survive the rebuild.
			this.setProxy(null, -1);
		}

		public override string ToString()
		{
			return this.name;
		}

		public void setProxy(string address, int port)
		{
			if (!dialup_connection)
			{
				RegistryKey srk = Registry.CurrentUser.OpenSubKey(IEConstants.LAN_SETTINGS, true);
				// A missing key or a missing value both give null proxy data, so only the new http
				// entry, if any, is written.
				string proxy_data = srk == null || srk.GetValue(REGISTRY_LAN_PROXYDATA)==null ? null : srk.GetValue(REGISTRY_LAN_PROXYDATA).ToString();
				string proxy_registry_string = this.buildProxyRegistryString(address, port, proxy_data);

				// The proxy is enabled when a port was given or any entry survived. For example,
				// disabling with "http=h:8080;ftp=f:21" stored still leaves ProxyEnable at 1,
				// because ftp remains.
				if (port > 0 || (proxy_registry_string != null && proxy_registry_string.Length > 0))
					srk.SetValue(REGISTRY_LAN_PROXYENABLED, 0x01);
				else
					srk.SetValue(REGISTRY_LAN_PROXYENABLED, 0x00);
				srk.DeleteValue(REGISTRY_LAN_PROXYDATA, false);
				srk.SetValue(REGISTRY_LAN_PROXYDATA, proxy_registry_string);
				srk.Close();
			}
			else
			{
				RegistryKey rk = Registry.CurrentUser.OpenSubKey(IEConstants.DIALUP_KEY, true);

				try
				{
					byte[] modified_data = (byte[])rk.GetValue(this.name);
					// The length byte gives how many bytes of proxy text follow offset 0x10. The
					// value is rebuilt as the header, then the new text, then the unchanged tail
					// that followed the old text.
					int number_proxy_data_bytes = Convert.ToInt16(modified_data[DIALUP_PROXYDATASIZE_POSITION]);
					string proxy_data = BinaryUtil.convertToString(
						new MemoryStream(modified_data),
						DIALUP_PROXYDATA_POSITION,
						number_proxy_data_bytes);
					String proxy_reg = this.buildProxyRegistryString(
						address,
						port,
						proxy_data);

					byte[] binary_proxy_reg = BinaryUtil.convertToBinary(proxy_reg);
					// For example, a 100-byte value with 20 old text bytes and 30 new bytes
					// becomes 110 bytes, and the tail that started at 36 moves to 46.
					byte[] allocated_modified_data = new byte[modified_data.Length - number_proxy_data_bytes + binary_proxy_reg.Length];
					System.Array.Copy(
						modified_data,
						0,
						allocated_modified_data,
						0,
						DIALUP_PROXYDATA_POSITION);

					allocated_modified_data[DIALUP_PROXYENABLED_POSITION] = !(port > 0 || (proxy_reg != null && proxy_reg.Length > 0)) ? DIALUP_PROXYDISABLED_FLAG : DIALUP_PROXYENABLED_FLAG;
					allocated_modified_data[DIALUP_PROXYDATASIZE_POSITION] = Convert.ToByte(binary_proxy_reg.Length);
					binary_proxy_reg.CopyTo(allocated_modified_data, DIALUP_PROXYDATA_POSITION);
					System.Array.Copy(
						modified_data,
						DIALUP_PROXYDATA_POSITION + number_proxy_data_bytes,
						allocated_modified_data,
						DIALUP_PROXYDATA_POSITION + binary_proxy_reg.Length,
						modified_data.Length - (DIALUP_PROXYDATA_POSITION + number_proxy_data_bytes));

					for (int i = 0; i < AOL_NAMES.Length; i++)//AOL Support
					{
						if (name.StartsWith(AOL_NAMES[i]))
						{
							rk.DeleteValue(AOL_MASKED_NAME, false);
							rk.SetValue(AOL_MASKED_NAME, allocated_modified_data);
							break;
						}
					}

					rk.DeleteValue(name, false);
					rk.SetValue(name, allocated_modified_data);
					rk.Close();
				}
				catch
				{
					this.active_connection = false;
					if (rk != null) rk.Close();
				}
			}
		}

		private IWebProxy getProxy(string proxy_info, ProxyTypeIndex index)
		{
			// A single part with no '=' is one proxy for every protocol. Otherwise the first part
			// that begins with the protocol's prefix is chosen.
			string[] proxy_info_array =
				(proxy_info != null && proxy_info.Length != 0) ? proxy_info.Split(PROXY_DELIMITER) : null;
			if (proxy_info_array == null)
				return null;
			string address_string = null;
			if (proxy_info_array.Length == 1 && proxy_info_array[0].IndexOf("=") == -1)
				address_string = proxy_info_array[0];
			else
			{
				for (int i = 0; i < proxy_info_array.Length; i++)
				{
					if (proxy_info_array[i].StartsWith(PROXY_TYPE[Convert.ToInt16(index)]))
					{
						address_string = proxy_info_array[i].Substring(PROXY_TYPE[Convert.ToInt16(index)].Length);
						break;
					}
				}
			}
			WebProxy proxy;
			if (address_string != null)
			{
				// The host is the text before the first ':' and the port is all text after it, so
				// "h:8080" gives host "h" and port 8080. A missing or leading ':' returns null, as
				// does a port that fails to parse.
				int host_start_index = address_string.IndexOf(ADDRESS_DELIMITER);
				int port_start_index = address_string.IndexOf(ADDRESS_DELIMITER) + 1;
				if (host_start_index <= 0 || port_start_index <= 0)
					return null;
				string host = address_string.Substring(0, host_start_index);
				string port = address_string.Substring(port_start_index);
				try
				{
					proxy = new WebProxy(host, Convert.ToInt32(port));
				}
				catch
				{
					proxy = null;
				}
				return proxy;
			}
			else
				return null;
		}

		private string buildProxyRegistryString(string address, int port, string proxy_data)
		{
			StringBuilder sb = new StringBuilder(255);
			if (port > 0)
			{
				// A null address falls back to Data.Constants.DEFAULT_ADDRESS.
				address = address==null ? Data.Constants.DEFAULT_ADDRESS : address;
				sb.Append(PROXY_TYPE[Convert.ToInt16(ProxyTypeIndex.HTTP)]);
				sb.Append(address);
				sb.Append(ADDRESS_DELIMITER);
				sb.Append(port);
			}
			// With no stored data, the result is just the http entry, or empty when the port is
			// not positive.
			if (proxy_data == null || proxy_data.Equals(""))
				return sb.ToString();
			// The HTTP slot stays null, so an old http entry is dropped and only the one built
			// above is kept.
			IWebProxy[] proxy_list = new IWebProxy[PROXY_TYPE.Length];
			proxy_list[Convert.ToInt32(ProxyTypeIndex.HTTPS)] = this.getProxy(proxy_data, ProxyTypeIndex.HTTPS);
			proxy_list[Convert.ToInt32(ProxyTypeIndex.FTP)] = this.getProxy(proxy_data, ProxyTypeIndex.FTP);
			proxy_list[Convert.ToInt32(ProxyTypeIndex.GOPHER)] = this.getProxy(proxy_data, ProxyTypeIndex.GOPHER);
			proxy_list[Convert.ToInt32(ProxyTypeIndex.SOCKS)] = this.getProxy(proxy_data, ProxyTypeIndex.SOCKS);

			Uri test_url = new Uri("http://www.proxycheck.example");
			for (int i = 0; i < proxy_list.Length; i++)
			{
				if (proxy_list[i] != null)
				{
					if (sb.Length > 0)
						sb.Append(PROXY_DELIMITER);
					// Each kept proxy is resolved against a fixed test URI to read back its host
					// and port. Entries are written in PROXY_TYPE order as "type=host:port",
					// joined by ';'.
					test_url = proxy_list[i].GetProxy(test_url);
					sb.Append(PROXY_TYPE[i]);
					sb.Append(test_url.Host);
					sb.Append(ADDRESS_DELIMITER);
					sb.Append(test_url.Port);
				}
			}
			return sb.ToString();
		}
	}
}
