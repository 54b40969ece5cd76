/*
 * Observer called with a request header, and again with both request and response headers.
 */
using Proxy.Http;

namespace Proxy
{
	public interface IProxyListener
	{
		void processProxyRequest(RequestHeader br);
		void processProxyResponse(RequestHeader br, ResponseHeader rh);
	}
}
