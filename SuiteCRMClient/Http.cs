/*
 * WebClient subclass that fixes the HTTP method and an optional timeout for every request it
 * issues. It also disables caching and keep-alive, and sends form-encoded UTF-8 bodies.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SuiteCRMClient
{
    public class Http : WebClient
    {
        private int _timeout;

        private string _method;
        private readonly HashSet<string> _availableMethods = new HashSet<string>{ "GET", "POST" };
        public Http(string method = "GET", int timeout = 0)
        {
            _timeout = timeout;
            // Only GET and POST are accepted; any other string, including lowercase "post", falls
            // back to GET.
            if (_availableMethods.Contains(method))
            {
                this._method = method;
            }
            else
            {
                this._method = "GET";
            }
            this.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = WebRequest.Create(address) as HttpWebRequest;
            // Zero or negative keeps the request's default timeout.
            if (_timeout > 0)
            {
                request.Timeout = _timeout;
            }
            request.Method = _method;
            // Each request opens a fresh connection instead of reusing one.
            request.KeepAlive = false;
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            return request;
        }
    }
}
