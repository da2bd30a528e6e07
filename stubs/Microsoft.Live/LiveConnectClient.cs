// Replacement of the Live SDK's REST client (Microsoft.Live: LiveConnectClient, LiveOperationResult,
// LiveConnectException): a GET goes to https://apis.live.net/v5.0/ (or $METADATAPROVIDER_SERVICES_URL) with the
// session's bearer token; the JSON reply becomes a dictionary that dynamic code reads as members.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Live
{
    public sealed class LiveConnectClient
    {
        internal const string ApiUrl = "https://apis.live.net/v5.0/";
        private static readonly HttpClient http = new HttpClient();

        public LiveConnectClient(LiveConnectSession session)
        {
            Session = session;
        }

        public LiveConnectSession Session { get; }

        public Task<LiveOperationResult> GetAsync(string path)
        {
            return GetAsync(path, CancellationToken.None);
        }

        /// <summary>GETs a path under the API (or an absolute URL); an error reply throws LiveConnectException.</summary>
        public async Task<LiveOperationResult> GetAsync(string path, CancellationToken ct)
        {
            string url = path.StartsWith("http://") || path.StartsWith("https://") ? path : ApiUrl + path.TrimStart('/');
            var request = new HttpRequestMessage(HttpMethod.Get, ServiceUrl(url));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Session.AccessToken);
            using (HttpResponseMessage response = await http.SendAsync(request, ct))
            {
                string raw = await response.Content.ReadAsStringAsync(ct);
                JsonElement json;
                try
                {
                    json = JsonDocument.Parse(raw).RootElement;
                }
                catch (JsonException)
                {
                    throw new LiveConnectException("request_failed", "The server's reply is not JSON: " + (int)response.StatusCode);
                }
                JsonElement error = default(JsonElement);
                bool hasError = json.ValueKind == JsonValueKind.Object && json.TryGetProperty("error", out error);
                if (hasError)
                {
                    throw new LiveConnectException(error.GetProperty("code").GetString(), error.GetProperty("message").GetString());
                }
                if (!response.IsSuccessStatusCode)
                {
                    throw new LiveConnectException("request_failed", "The request failed: " + (int)response.StatusCode);
                }
                return new LiveOperationResult((IDictionary<string, object>)ToObject(json), raw);
            }
        }

        /// <summary>The URL with its scheme and host replaced by $METADATAPROVIDER_SERVICES_URL where that is set.</summary>
        internal static string ServiceUrl(string url)
        {
            string services = Environment.GetEnvironmentVariable("METADATAPROVIDER_SERVICES_URL");
            if (string.IsNullOrEmpty(services))
            {
                return url;
            }
            var uri = new Uri(url);
            // Only the path and query are kept, so when METADATAPROVIDER_SERVICES_URL is set,
            // every GetAsync call goes to that server instead of the Live API host that the SDK
            // calls.
            return services.TrimEnd('/') + uri.PathAndQuery;
        }

        private static object ToObject(JsonElement json)
        {
            switch (json.ValueKind)
            {
                case JsonValueKind.Object:
                    var result = new LiveResultDictionary();
                    foreach (JsonProperty property in json.EnumerateObject())
                    {
                        result[property.Name] = ToObject(property.Value);
                    }
                    return result;
                case JsonValueKind.Array:
                    return json.EnumerateArray().Select(ToObject).ToList();
                case JsonValueKind.String:
                    return json.GetString();
                case JsonValueKind.Number:
                    int i;
                    long l;
                    return json.TryGetInt32(out i) ? i : json.TryGetInt64(out l) ? (object)l : json.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }

    public sealed class LiveOperationResult
    {
        internal LiveOperationResult(IDictionary<string, object> result, string rawResult)
        {
            Result = result;
            RawResult = rawResult;
        }

        public IDictionary<string, object> Result { get; }

        public string RawResult { get; }
    }

    public sealed class LiveConnectException : Exception
    {
        public LiveConnectException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    /// <summary>A JSON object: a dictionary whose keys dynamic code reads as members (a missing one is null).</summary>
    internal sealed class LiveResultDictionary : DynamicObject, IDictionary<string, object>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            values.TryGetValue(binder.Name, out result);
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = this[(string)indexes[0]];
            return true;
        }

        public object this[string key]
        {
            get
            {
                object value;
                values.TryGetValue(key, out value);
                return value;
            }
            set { values[key] = value; }
        }

        public ICollection<string> Keys => values.Keys;
        public ICollection<object> Values => values.Values;
        public int Count => values.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => values.Add(key, value);
        public void Add(KeyValuePair<string, object> item) => values.Add(item.Key, item.Value);
        public void Clear() => values.Clear();
        public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)values).Contains(item);
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, arrayIndex);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        public bool Remove(string key) => values.Remove(key);
        public bool Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)values).Remove(item);
        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => values.GetEnumerator();
    }
}
