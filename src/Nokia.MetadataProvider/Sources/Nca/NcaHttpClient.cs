/*
 * Performs blocking GET, POST, PUT and DELETE calls over HttpWebRequest. Each call starts the
 * asynchronous Begin/End pattern and waits on a ManualResetEvent until a callback sets it or
 * TimeoutMS elapses. Each verb has its own event and string fields, which the callbacks write and
 * the public method reads after the wait, so calls of the same verb on one instance must not
 * overlap. Response fields are seeded with the NoResponse sentinel so a timeout is recognisable.
 * GET throws when the sentinel remains; the other verbs return whatever string the field holds.
 */
namespace Nokia.MetadataProvider.Sources.Nca {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    using Nokia.MetadataProvider.Utilities.Logging;

    internal class NcaHttpClient : INcaHttpClient, IDisposable {
        #region Constants

        private const int DefaultTimeout = -1;

        /// <summary>
        /// Sentinel written into the response field before each request; a field still holding it
        /// after the wait means no callback stored a result.
        /// </summary>
        private const string NoResponse = "No Response";

        /// <summary>
        /// Created anew by each RequestGet and set by _getResponseCallback; the calling thread
        /// blocks on it.
        /// </summary>
        private ManualResetEvent _request_get_done;

        private ManualResetEvent _request_post_done;

        private ManualResetEvent _requestPutDone;

        private ManualResetEvent _requestDeleteDone;

        private static readonly Logger LOG = Logger.GetLogger(typeof(NcaHttpClient));

        /// <summary>
        /// Default for the parameterless constructor: 30000 ms, that is 30 seconds.
        /// </summary>
        private static int configTimeout = 30000;

        /// <summary>
        /// Written by the GET callback on a pool thread and read by RequestGet after the wait.
        /// </summary>
        private string _get_response_string = string.Empty;

        private string _post_response_string = string.Empty;

        /// <summary>
        /// Body handed from RequestPost to _postRequestCallback, which sends it as UTF-8 bytes.
        /// </summary>
        private string _post_request_string = string.Empty;

        private string _deleteResponseString = string.Empty;

        private string _putResponseString = string.Empty;

        private string _putRequestString = string.Empty;

        /// <summary>
        /// Body handed from RequestPut to PutRequestCallback.
        /// </summary>
        private string _postPutRequestString = string.Empty;

        #endregion Constants

        #region Events

        public delegate void NotifyNcaNotification(string notification);

        /// <summary>
        /// Static, so subscribers hear about GET failures from every instance; it is raised only in
        /// RequestGet's catch block.
        /// </summary>
        public static event NotifyNcaNotification OnNotifyUserEvent;

        #endregion Events

        #region Constructors

        public NcaHttpClient() : this(configTimeout) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NcaHttpClient" /> class.
        /// </summary>
        public NcaHttpClient(int timeoutMs) {
            this.TimeoutMS = timeoutMs;
            // The logger is static, so each construction resets the shared level to INFO.
            LOG.Level = LogLevel.INFO;
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// Milliseconds each public request waits for its callback; -1 waits without limit.
        /// </summary>
        public int TimeoutMS { get; set; }

        #endregion Fields


        #region Methods

        #region GetRequest

        public string RequestGet(string uri, string requestParams) {
            return this.RequestGet(uri, requestParams, null);
        }

        /// <summary>
        /// uri and requestParams are joined with no separator, so uri must end with '/' as
        /// NcaConfig.HttpLocalhostUri does, and requestParams must not start with one. Returns the
        /// body text, or throws after notifying subscribers.
        /// </summary>
        public string RequestGet(string uri, string requestParams, Dictionary<string, string> customHeaders) {
            this._get_response_string = NoResponse;
            string func = string.Format("RequestGet(uri, \"{0}\", headers)", requestParams);

            try {
                LOG.Debug(func);

                var request = (HttpWebRequest)WebRequest.Create(string.Concat(uri, requestParams));
                request.ContentType = NcaConnectConsts.HttpContentTypeJson;
                request.Method = NcaConnectConsts.HttpMethodGet;

                if (customHeaders != null) {
                    foreach (KeyValuePair<string, string> kvp in customHeaders) {
                        // Indexer assignment, so a repeated key overwrites the earlier value
                        // instead of throwing.
                        request.Headers[kvp.Key] = kvp.Value;
                    }
                }

                // The event is created before BeginGetResponse because the callback can run and
                // Set it before WaitOne is reached.
                this._request_get_done = new ManualResetEvent(false);
                request.BeginGetResponse(this._getResponseCallback, request);
                // The wait result is ignored; a timeout leaves the sentinel in place, which the
                // check below turns into an exception.
                this._request_get_done.WaitOne(this.TimeoutMS);

                if (this._get_response_string == NoResponse) {
                    throw new Exception("The request failed: " + uri + requestParams);
                } else {
                    LOG.Debug(func + ": returning: [" + _get_response_string + "]");
                    return this._get_response_string;
                }

            } catch (Exception ex) {
                // Subscribers are told first, then the original exception is rethrown; failures
                // while building the request take this path too.
                if (OnNotifyUserEvent != null) {
                    OnNotifyUserEvent("ERROR (RequestGet): " + ex.Message);
                }
                throw;
            }
        }

        /// <summary>
        /// Runs on a pool thread. EndGetResponse throws WebException for error HTTP statuses, so
        /// those, like network failures, leave the NoResponse sentinel.
        /// </summary>
        private void _getResponseCallback(IAsyncResult f_asynch_result) {
            HttpWebResponse response = null;
            try {
                var request = (HttpWebRequest)f_asynch_result.AsyncState;
                response = (HttpWebResponse)request.EndGetResponse(f_asynch_result);

                var getResponseStream = response.GetResponseStream();

                var sr = new StreamReader(getResponseStream);

                this._get_response_string = sr.ReadToEnd();
            } catch (Exception) {
                this._get_response_string = NoResponse;
            } finally {
                if (response != null) {
                    response.Close();
                }
                response = null;
                // Set in finally, after the field is written, so the caller always wakes and reads
                // the final value.
                this._request_get_done.Set();
            }
        }

        #endregion GetRequest

        #region PostRequest

        public string RequestPost(string post_request, string content) {
            return this.RequestPost(post_request, content, null);
        }

        /// <summary>
        /// Works in two async steps: the request-stream callback writes the body, and the response
        /// callback records the outcome. Returns the status code name (for example Created for
        /// 201), an empty string for chunked replies, 'Failed: ' plus a message, or NoResponse on
        /// timeout; these outcomes are returned as strings rather than thrown.
        /// </summary>
        public string RequestPost(string post_request, string content, Dictionary<string, string> customHeaders) {
            var request = (HttpWebRequest)WebRequest.Create(post_request);

            request.ContentType = NcaConnectConsts.HttpContentTypeJson;
            request.Method = NcaConnectConsts.HttpMethodPost;
            this._request_post_done = new ManualResetEvent(false);
            // Both fields are set before BeginGetRequestStream so the callbacks never see a
            // previous call's body or result.
            this._post_request_string = content;
            this._post_response_string = NoResponse;

            if (customHeaders != null) {
                foreach (KeyValuePair<string, string> kvp in customHeaders) {
                    request.Headers[kvp.Key] = kvp.Value;
                }
            }
            request.BeginGetRequestStream(this._postRequestCallback, request);

            this._request_post_done.WaitOne(this.TimeoutMS);

            return this._post_response_string;
        }

        /// <summary>
        /// Sets the event only on failure; on success _postResponseCallback sets it once the reply
        /// arrives.
        /// </summary>
        private void _postRequestCallback(IAsyncResult f_asynch_result) {
            try {
                var request = (HttpWebRequest)f_asynch_result.AsyncState;
                var strm = request.EndGetRequestStream(f_asynch_result);

                // Convert the post data to a byte array
                byte[] buff = Encoding.UTF8.GetBytes(this._post_request_string);
                strm.Write(buff, 0, buff.Length);
                // The request stream is closed before the response is requested so the body is
                // complete.
                strm.Close();

                request.BeginGetResponse(
                    /*  The AsyncCallback delegate references the callback method to invoke when */
                    /*  the application finishes sending data to the Internet resource. */
                            this._postResponseCallback,
                        /*  The second parameter of BeginGetResponse() is an object containing state */
                        /*  information for this asynchronous request. You can use state-information */
                        /*  objects to pass information into the callback method. */
 request);
            } catch (Exception ex) {
                this._post_response_string = "Failed: " + ex.Message;
                this._request_post_done.Set();
            }
        }

        private void _postResponseCallback(IAsyncResult f_asynch_result) {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            try {
                request = (HttpWebRequest)f_asynch_result.AsyncState;
                response = (HttpWebResponse)request.EndGetResponse(f_asynch_result);

                // Chunked replies yield an empty string; other replies yield only the status code
                // name, which UploadFile compares with Created.
                if ("chunked" == response.Headers["Transfer-Encoding"]) {
                    this._post_response_string = string.Empty;
                } else {
                    Stream responseStream = response.GetResponseStream();
                    var sr = new StreamReader(responseStream);

                    this._post_response_string = response.StatusCode.ToString();
                }

            } catch (Exception ex) {
                this._post_response_string = "Failed: " + ex.Message;
            } finally {
                if (response != null) {
                    response.Close();
                }
                response = null;
                // Set in finally so RequestPost wakes on both success and failure.
                this._request_post_done.Set();
            }
        }

        #endregion Post request

        #region RequestDelete

        /// <summary>
        /// DELETE follows the POST pattern but sends no body. It returns the reply body text: empty
        /// for a chunked or empty reply, 'Failed: ' plus a message, or NoResponse on timeout.
        /// DeleteMedia counts only an empty string as success.
        /// </summary>
        public string RequestDelete(string deleteRequest) {
            var request = (HttpWebRequest)WebRequest.Create(deleteRequest);
            request.ContentType = NcaConnectConsts.HttpContentTypeJson;
            request.Method = NcaConnectConsts.HttpMethodDelete;
            this._requestDeleteDone = new ManualResetEvent(false);
            this._deleteResponseString = NoResponse;

            request.BeginGetRequestStream(this.DeleteRequestCallback, request);

            this._requestDeleteDone.WaitOne(this.TimeoutMS);

            return this._deleteResponseString;
        }

        private void DeleteRequestCallback(IAsyncResult asyncResult) {
            try {
                var request = (HttpWebRequest)asyncResult.AsyncState;
                // The request stream is opened, but nothing is written to it for DELETE.
                request.EndGetRequestStream(asyncResult);

                request.BeginGetResponse(this.DeleteResponseCallback, request);
            } catch (Exception ex) {
                this._deleteResponseString = "Failed: " + ex.Message;
                this._requestDeleteDone.Set();
            }
        }

        private void DeleteResponseCallback(IAsyncResult asyncResult) {
            try {
                var request = (HttpWebRequest)asyncResult.AsyncState;
                var response = (HttpWebResponse)request.EndGetResponse(asyncResult);

                // For non-chunked replies the body text, not the status name, is kept.
                if ("chunked" == response.Headers["Transfer-Encoding"]) {
                    this._deleteResponseString = string.Empty;
                } else {
                    Stream responseStream = response.GetResponseStream();
                    var sr = new StreamReader(responseStream);

                    this._deleteResponseString = sr.ReadToEnd();
                }

                response.Close();
                response = null;
            } catch (Exception ex) {
                this._deleteResponseString = "Failed: " + ex.Message;
            } finally {
                this._requestDeleteDone.Set();
            }
        }
        #endregion RequestDelete

        #region RequestPut

        /// <summary>
        /// Same two-step flow as POST, except that the non-chunked result is the reply body text
        /// rather than the status name.
        /// </summary>
        public string RequestPut(string request, string content) {
            var httpRequest = (HttpWebRequest)WebRequest.Create(request);

            httpRequest.ContentType = NcaConnectConsts.HttpContentTypeJson;
            httpRequest.Method = NcaConnectConsts.HttpMethodPut;
            this._requestPutDone = new ManualResetEvent(false);
            this._postPutRequestString = content;
            this._putResponseString = NoResponse;

            httpRequest.BeginGetRequestStream(this.PutRequestCallback, httpRequest);

            this._requestPutDone.WaitOne(this.TimeoutMS);

            return this._putResponseString;
        }

        private void PutRequestCallback(IAsyncResult asyncResult) {
            try {
                var request = (HttpWebRequest)asyncResult.AsyncState;
                var strm = request.EndGetRequestStream(asyncResult);
                var buff = Encoding.UTF8.GetBytes(this._postPutRequestString);

                strm.Write(buff, 0, buff.Length);
                strm.Close();
                request.BeginGetResponse(
                /*  The AsyncCallback delegate references the callback method to invoke when */
                /*  the application finishes sending data to the Internet resource. */
                        this.PutResponseCallback,
                    /*  The second parameter of BeginGetResponse() is an object containing state */
                    /*  information for this asynchronous request. You can use state-information */
                    /*  objects to pass information into the callback method. */
     request);
            } catch (Exception ex) {
                this._putResponseString = "Failed: " + ex.Message;
                this._requestPutDone.Set();
            }
        }

        private void PutResponseCallback(IAsyncResult asyncResult) {
            try {
                var request = (HttpWebRequest)asyncResult.AsyncState;
                var response = (HttpWebResponse)request.EndGetResponse(asyncResult);

                if ("chunked" == response.Headers["Transfer-Encoding"]) {
                    this._putResponseString = string.Empty;
                } else {
                    Stream responseStream = response.GetResponseStream();
                    var sr = new StreamReader(responseStream);

                    this._putResponseString = sr.ReadToEnd();
                }

                response.Close();
                response = null;
            } catch {
            } finally {
                // Also reached after a swallowed failure, which leaves _putResponseString at
                // NoResponse, the same value a timeout gives.
                this._requestPutDone.Set();
            }
        }

        #endregion RequestPut

        #region jpDispose

        /// <summary>
        /// Only the event from each verb's latest call is disposed; verbs never used still hold
        /// null and are skipped.
        /// </summary>
        public void Dispose() {
            if (this._request_get_done != null) {
                this._request_get_done.Dispose();
            }
            if (this._request_post_done != null) {
                this._request_post_done.Dispose();
            }
            if (this._requestPutDone != null) {
                this._requestPutDone.Dispose();
            }
            if (this._requestDeleteDone != null) {
                this._requestDeleteDone.Dispose();
            }
        }

        #endregion jpDispose

        #endregion Methods
    }
}
