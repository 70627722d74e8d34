/*
 * A WebClient that carries cookies between its own requests: every HTTP request it creates shares
 * one CookieContainer, so cookies set by one response are sent with later ones.
 */
using System;
using System.Net;


namespace Base
{
    class CookieAwareWebClient : WebClient
    {
        private CookieContainer m_container = new CookieContainer();

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = null;
            try
            {
                request = base.GetWebRequest(address);
                // Requests for non-HTTP schemes are returned without a cookie container.
                if (request is HttpWebRequest)
                {
                    (request as HttpWebRequest).CookieContainer = m_container;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return request;
        }
    }
}
