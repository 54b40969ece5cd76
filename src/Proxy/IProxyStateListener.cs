/*
 * Lifecycle callbacks, each given the ProxyServer that started, suspended, resumed, restarted or
 * stopped.
 */
namespace Proxy
{
	public interface IProxyStateListener
	{
		void proxyStarted(ProxyServer p);
		void proxySuspended(ProxyServer p);
		void proxyResumed(ProxyServer p);
		void proxyRestarted(ProxyServer p);
		void proxyStopped(ProxyServer p);
	}
}
