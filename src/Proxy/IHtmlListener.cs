/*
 * Hook that gets page HTML by ref, so an implementation can replace the text.
 */
using Proxy.Http;

namespace Proxy
{
	public interface IHtmlListener
	{
		void processProxyHtml(BrowserRequest br, ResponseHeader hr, ref string html, bool javascript);
	}
}
