/*
 * Hook that takes response bytes and returns the content to use in their place.
 */
using Proxy.Http;

namespace Proxy
{
	public interface IProxyContentListener
	{
		byte[] processProxyContent(RequestHeader br, ResponseHeader hr, byte[] content);
	}
}
