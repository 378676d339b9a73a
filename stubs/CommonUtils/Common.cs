// Stand-in for the outside library CommonUtils, which can't be had: only the members that DataBridge
// calls (JsonUtils.ToJSON, NetUtils.HttpRequest), written from its callers.
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CommonUtils.Common
{
    public static class JsonUtils
    {
        public static string ToJSON(this object obj) => JsonConvert.SerializeObject(obj);
    }

    public static class NetUtils
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// POSTs data to url and returns the answer's body: as a JSON body when isJson (a string as it
        /// is, anything else serialized), else form-encoded from a dictionary's pairs.
        /// </summary>
        public static async Task<string> HttpRequest(string url, object data, bool isJson, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            if (!isJson && data is IDictionary<string, object> pairs)
                request.Content = new FormUrlEncodedContent(pairs.Select(p => new KeyValuePair<string, string>(p.Key, p.Value?.ToString())));
            else
                request.Content = new StringContent(data as string ?? data.ToJSON(), Encoding.UTF8, isJson ? "application/json" : "application/x-www-form-urlencoded");
            if (headers != null)
                foreach (var h in headers)
                    request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            using (var response = await client.SendAsync(request))
                return await response.Content.ReadAsStringAsync();
        }
    }
}
