using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolmeDor.Configs;
using SyriBex.MiroRenExceptions;

namespace SuiteCRMClient
{
    /// <summary>
    /// Calls one method of the CRM's REST service: a form post of the method name and its JSON
    /// data to the session's CRM address plus the REST path, answered with JSON.
    /// </summary>
    public class RestClient
    {
        private const int InvalidSessionErrorNumber = 11;
        private readonly CRMProxy _crmProxy;
        private Http _http;

        public RestClient(CRMProxy crmProxy)
        {
            _crmProxy = crmProxy;
        }

        /// <summary>
        /// An error answer from the CRM is thrown: an expired session as
        /// SugarSessionExpiredException, anything else as SugarServerErrorException.
        /// </summary>
        public async Task<T> GetResponse<T>(string method, object data, int timeout = 0)
        {
            var address = new Uri(_crmProxy.CrmUserSession.CrmUri, MiroRenCRMAddInConfig.RestPath);
            var body = new StringBuilder()
                .Append("method=").Append(WebUtility.UrlEncode(method))
                .Append("&input_type=JSON&response_type=JSON&rest_data=")
                .Append(WebUtility.UrlEncode(JsonConvert.SerializeObject(data)))
                .ToString();
            string response;
            using (var http = new Http("POST", timeout) { Encoding = Encoding.UTF8 })
            {
                _http = http;
                response = await http.UploadStringTaskAsync(address, body).ConfigureAwait(false);
            }
            var answer = JToken.Parse(response);
            var error = answer as JObject;
            if (error != null && error["number"] != null && error["description"] != null)
            {
                if ((int)error["number"] == InvalidSessionErrorNumber)
                {
                    throw new SugarSessionExpiredException();
                }
                throw new SugarServerErrorException((string)error["description"], (string)error["number"], method);
            }
            return answer.ToObject<T>();
        }

        /// <summary>
        /// Aborts the request in progress, if any; its task then fails.
        /// </summary>
        public void Cancel()
        {
            _http?.CancelAsync();
        }
    }
}
