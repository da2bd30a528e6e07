/*
 * Builds X-NCC-Range header values of the form items=from-to and wraps them in one-entry
 * dictionaries, which NcaHttpClient copies onto outgoing requests.
 */
namespace Nokia.MetadataProvider.Sources.Nca {
    using System.Collections.Generic;
    using System.Text;

    internal sealed class NcaConnectUtil {
        /// <summary>
        /// Example: (10, 20) gives items=10-20; the bounds are not checked, so a from greater than
        /// to is passed through as is.
        /// </summary>
        public static string GetRangeHeaderValue(int from, int to) {
            var rangeHeaderValue = new StringBuilder("items=");
            rangeHeaderValue.Append(from);
            rangeHeaderValue.Append("-");
            rangeHeaderValue.Append(to);

            return rangeHeaderValue.ToString();
        }

        /// <summary>
        /// Always yields items=0-10.
        /// </summary>
        public static string GetRangeHeaderValue_ALL() {
            return GetRangeHeaderValue(0, 10);
        }

        public static Dictionary<string, string> GetCustomNcaRequestHeaderWithRangeSet(int from, int to) {
            var customHeaders = new Dictionary<string, string>();
            customHeaders[NcaConnectConsts.HttpRequestHeadernameNccRange] = GetRangeHeaderValue(from, to);
            return customHeaders;
        }

        /// <summary>
        /// Returns a fresh dictionary on each call, so a caller may add headers without affecting
        /// other callers.
        /// </summary>
        public static Dictionary<string, string> GetDefaultNcaRequestHeaders() {
            var customHeaders = new Dictionary<string, string>();
            customHeaders[NcaConnectConsts.HttpRequestHeadernameNccRange] = GetRangeHeaderValue_ALL();
            return customHeaders;
        }
    }
}
