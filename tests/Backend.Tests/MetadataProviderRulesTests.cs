/*
 * Exercises the metadata provider's helpers one rule at a time by calling them directly: extension
 * checks, NCA listing deserialization and validation, notification parsing, the async batch
 * enumerator, directory names, culture-independent number parsing, and the OAuth 2.0 reply parsing
 * and token refresh. Network access is replaced in one of two ways. TokenEndpoint and
 * ListingClient return canned replies in place of a server. Serve starts a real HttpListener on a
 * loopback port that answers requests strictly in arrival order, so the NCA HTTP client's waiting
 * and timeouts can be observed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Sources.Flickr.Mappers;
using Nokia.MetadataProvider.Sources.Nca;
using Nokia.MetadataProvider.Sources.Picasa.API;
using Nokia.MetadataProvider.Web.WebAuthentication;
using Nokia.MetadataProvider.Web.WebService;
using Xunit;

namespace Backend.Tests
{
    public class MetadataProviderRulesTests
    {
        [Fact]
        public void FileTypesGoByExtension()
        {
            // The extension check ignores case, since both ".JPG" and ".MP4" are accepted.
            Assert.True(FileTypes.IsOsSupportedImageFile("WP_001.JPG"));
            Assert.True(FileTypes.IsOsSupportedImageFile("pano.npo"));
            Assert.False(FileTypes.IsOsSupportedImageFile("WP_002.mp4"));
            Assert.True(FileTypes.IsOsSupportedVideoFile("WP_002.MP4"));
            Assert.True(FileTypes.IsOsSupportedMediaFile("clip.3gp"));
            Assert.False(FileTypes.IsOsSupportedMediaFile("notes.txt"));
            // A bare "jpg" with no dot before it is not taken as a media file.
            Assert.False(FileTypes.IsOsSupportedMediaFile("jpg"));
        }

        [Fact]
        public void DirectoryListingTypesEachItemsMetadataByTheListingsType()
        {
            // The listing's "type" decides the metadata class of every item, so both the folder
            // with an empty "meta" and the file are read under "Videos".
            NcaDirectoryList videos = NcaJsonSerializer.DeserializeDirectory(
                "{\"type\":\"Videos\",\"total\":2,\"offset\":0,\"items\":[" +
                "{\"name\":\"Camera Roll\",\"path\":\"/fs/Videos/\",\"is_dir\":true,\"meta\":{}}," +
                "{\"name\":\"v.mp4\",\"path\":\"/fs/Videos/\",\"is_dir\":false,\"meta\":{\"width\":320,\"height\":240,\"size\":9,\"duration\":\"0:00:05\"}}]}");
            Assert.Equal(2u, videos.Total);
            Assert.True(videos.Items[0].IsDir);
            var video = Assert.IsType<NcaDirectoryVideoMetadata>(videos.Items[1].Meta);
            // The duration stays the string from the JSON, while width is unsigned and size is a
            // long.
            Assert.Equal(("0:00:05", 320u, 9L), (video.Duration, video.Width, video.Size));

            NcaDirectoryList pictures = NcaJsonSerializer.DeserializeDirectory(
                "{\"type\":\"Pictures\",\"total\":1,\"items\":[{\"name\":\"a.jpg\",\"path\":\"/\",\"is_dir\":false,\"meta\":{\"width\":0,\"height\":4}}]}");
            Assert.IsType<NcaDirectoryPictureMetadata>(pictures.Items[0].Meta);
            // The item still gets picture metadata, yet IsValidDirectoryListItem rejects it; its
            // width is 0.
            Assert.False(NcaServiceHelper.IsValidDirectoryListItem(pictures.Items[0]));

            // An empty "items" array gives an empty list rather than null.
            Assert.Empty(NcaJsonSerializer.DeserializeDirectory("{\"type\":\"Pictures\",\"total\":0,\"items\":[]}").Items);
            // This listing has no "total" and an item with only a name; deserialization throws,
            // and any exception type passes.
            Assert.ThrowsAny<Exception>(() => NcaJsonSerializer.DeserializeDirectory("{\"type\":\"Pictures\",\"items\":[{\"name\":\"a.jpg\"}]}"));
        }

        [Fact]
        public async Task MalformedNotificationsAreRejectedOrIgnored()
        {
            var helper = new NcaServiceHelper();

            // A "media.music" notification is refused with NotSupportedException even with a
            // trailing CRLF, whereas truncated JSON only has to throw something.
            await Assert.ThrowsAsync<NotSupportedException>(() => helper.NotificationHandler("{\"id\":1,\"type\":\"media.music\",\"status\":\"NEW\"}\r\n", "phone"));
            await Assert.ThrowsAnyAsync<Exception>(() => helper.NotificationHandler("{\"id\":1,\"type\":", "phone"));
            // The device handler must swallow truncated JSON and a bare type, because the test
            // passes only if neither call throws.
            helper.DeviceNotificationHandler("{\"type\":");
            helper.DeviceNotificationHandler("{\"type\":\"media.pictures\"}");
        }

        [Fact]
        public async Task BatchEnumeratorKeepsBatchesLargerThanItsSizeAndStopsAfterAShortOne()
        {
            var ranges = new List<(int, int)>();
            // With a batch size of 10, the initializer is asked for the inclusive range
            // start..start+9.
            var enumerator = new AsyncBatchEnumerator<string, int, int>(10)
            {
                BatchInitializer = async (input, start, end) =>
                {
                    ranges.Add((start, end));
                    await Task.Yield();
                    // The first batch returns 13 items, which is more than the batch size. The
                    // second returns 2, which is fewer, so no third range is requested.
                    return start == 0 ? Enumerable.Range(0, 13) : start == 10 ? Enumerable.Range(13, 2) : Enumerable.Empty<int>();
                },
                CurrentGetter = i => i,
            };
            await enumerator.Initialize("album");

            // All 15 items come through, including the 3 that exceed the first batch's size.
            Assert.Equal(Enumerable.Range(0, 15), await ReadAtMost(enumerator, int.MaxValue));
            // The second start is 10, not 13: the start advances by the batch size, not by the
            // number of items received.
            Assert.Equal(new[] { (0, 9), (10, 19) }, ranges);
        }

        /// <summary>
        /// Awaits each task before asking for the next one, because Take is lazy; the count caps
        /// reading in case the enumerator never ends.
        /// </summary>
        private static async Task<List<int>> ReadAtMost(IEnumerable<Task<int>> enumerator, int count)
        {
            var items = new List<int>();
            foreach (Task<int> item in enumerator.Take(count))
            {
                items.Add(await item);
            }
            return items;
        }

        [Fact]
        public async Task BatchEnumeratorOfSizeZeroReadsOneBatchAndALaterBatchThatFailsToLoadEndsIt()
        {
            // A size of 0 makes the single initializer call return the whole album of 3.
            var whole = new AsyncBatchEnumerator<string, int, int>(0)
            {
                BatchInitializer = (input, start, end) => Task.FromResult(Enumerable.Range(0, 3)),
                CurrentGetter = i => i,
            };
            await whole.Initialize("album");
            Assert.Equal(new[] { 0, 1, 2 }, await ReadAtMost(whole, 10));

            var failing = new AsyncBatchEnumerator<string, int, int>(2)
            {
                BatchInitializer = (input, start, end) => Task.FromResult(start == 0 ? Enumerable.Range(0, 2) : null),
                CurrentGetter = i => i,
            };
            await failing.Initialize("album");
            // the end of a full batch reads as one more, default, item
            Assert.Equal(new[] { 0, 1, 0 }, await ReadAtMost(failing, 10));
        }

        [Fact]
        public void DirectoryNameIsWhatPrecedesTheLastSeparator()
        {
            // The split is made at the last '/'.
            Assert.Equal("/fs/Pictures", PathUtil.GetDirectoryName("/fs/Pictures/WP_001.jpg"));
            // With no separator the result is an empty string, not null.
            Assert.Equal(string.Empty, PathUtil.GetDirectoryName("WP_001.jpg"));
            // A trailing separator leaves the whole folder path.
            Assert.Equal("/fs/Pictures", PathUtil.GetDirectoryName("/fs/Pictures/"));
        }

        [Fact]
        public void MappersReadTheServicesDotDecimalsUnderAnyCultureAndTakeOnlyUnixSeconds()
        {
            var mapper = new PhotoMapper();
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so reading "60.17" by the current
            // culture would not give 60.17.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(60.17, mapper.ParseNullableDouble("60.17"));
                // Position holds latitude and longitude separated by a space, and each property
                // reads its own part.
                var point = new PicasaGeoPoint { Position = "60.17 24.94" };
                Assert.Equal((60.17, 24.94), (point.Latitude, point.Longitude));
            }
            finally
            {
                // Restored in finally so that later tests in the same process don't run under
                // de-DE.
                CultureInfo.CurrentCulture = culture;
            }
            // The mapper gives DateTime.MinValue for this value instead of a date.
            Assert.Equal(DateTime.MinValue, mapper.ParseUnixTime("1399111200000"));
        }

        /// <summary>
        /// A subclass is needed to call the authenticator's ParseResponse, which the test can't
        /// reach from outside.
        /// </summary>
        private sealed class ResponseParser : OAuth20Authenticator
        {
            public IDictionary<string, string> Parse(string response)
            {
                return ParseResponse(response);
            }
        }

        [Fact]
        public void SignInRepliesParseWithEmptyPartsParametersWithoutValuesAndRepeatedKeys()
        {
            // An empty reply gives an empty dictionary.
            Assert.Empty(new ResponseParser().Parse(string.Empty));
            // Only the part after '?' is read. "state" has no '=', the second "code" follows the
            // first, and the trailing '&' adds nothing.
            IDictionary<string, string> reply = new ResponseParser().Parse("https://localhost/callback?code=a&state&code=b&");
            // The last repeated key wins, and a key without a value maps to an empty string.
            Assert.Equal(new Dictionary<string, string> { ["code"] = "b", ["state"] = string.Empty }, reply);
        }

        /// <summary>An OAuth 2.0 token endpoint that rotates refresh tokens.</summary>
        private sealed class TokenEndpoint : IWebServiceAccessor
        {
            /// <summary>
            /// Holds the most recent request sent to PostAsync, so the test can inspect the form
            /// that the refresh posted.
            /// </summary>
            public IWebServiceRequest Sent { get; private set; }

            /// <summary>
            /// Every POST succeeds with a new access token and a new refresh token. The cast
            /// through object compiles for any T but succeeds only when T can hold an
            /// OAuth20TokenResponse.
            /// </summary>
            public Task<IWebServiceResponse<T>> PostAsync<T>(IWebServiceRequest request) where T : class
            {
                Sent = request;
                var token = new OAuth20TokenResponse { AccessToken = "access-2", ExpiresIn = "3600", RefreshToken = "refresh-2" };
                return Task.FromResult<IWebServiceResponse<T>>(new WebServiceResponse<T> { Content = (T)(object)token, IsSuccessStatusCode = true, StatusCode = 200 });
            }

            /// <summary>
            /// A refresh is expected to POST only, so GET and DELETE throw.
            /// </summary>
            public Task<IWebServiceResponse<T>> GetAsync<T>(IWebServiceRequest request) where T : class
            {
                throw new NotSupportedException();
            }

            public Task<IWebServiceResponse<T>> DeleteAsync<T>(IWebServiceRequest request) where T : class
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public async Task ARefreshSendsItsGrantTypeAndKeepsTheRotatedRefreshToken()
        {
            var endpoint = new TokenEndpoint();
            IServiceAuthenticationResult result = await new OAuth20Authenticator(endpoint).RefreshTokenAsync(new RefreshTokenRequest
            {
                RefreshTokenUrl = "https://accounts.google.com/o/oauth2/token", ApiKey = "client", SecretKey = "secret",
                Token = new OAuthToken { Token = "access-1", Refresh = "refresh-1" },
            });

            // The posted form names the refresh_token grant and carries the old refresh token.
            Assert.Equal(("refresh_token", "refresh-1"), (endpoint.Sent.Parameters["grant_type"], endpoint.Sent.Parameters["refresh_token"]));
            // The result takes the refresh token from the reply rather than keeping "refresh-1".
            Assert.Equal(("access-2", "refresh-2"), (result.Token.Token, result.Token.Refresh));
        }

        /// <summary>An NCA server whose replies are given in turn.</summary>
        private sealed class ListingClient : INcaHttpClient
        {
            /// <summary>
            /// Each GET dequeues the next reply in order; a request beyond the queued replies makes
            /// Dequeue throw InvalidOperationException.
            /// </summary>
            public Queue<string> Replies { get; } = new Queue<string>();

            public int TimeoutMS { get; set; }

            public string RequestGet(string uri, string requestParams)
            {
                return Replies.Dequeue();
            }

            public string RequestGet(string uri, string requestParams, Dictionary<string, string> customHeaders)
            {
                return Replies.Dequeue();
            }

            /// <summary>
            /// Listing is expected to use GET only, so the other verbs throw.
            /// </summary>
            public string RequestPost(string post_request, string content, Dictionary<string, string> customHeaders)
            {
                throw new NotSupportedException();
            }

            public string RequestDelete(string deleteRequest)
            {
                throw new NotSupportedException();
            }

            public string RequestPut(string copyRequest, string content)
            {
                throw new NotSupportedException();
            }
        }

        [Fact]
        public void AWholeListingEndsAtAFollowingPageWithNoListing()
        {
            var client = new ListingClient();
            // The first page claims a total of 2 but carries no items.
            client.Replies.Enqueue("{\"type\":\"Pictures\",\"total\":2,\"items\":[]}");
            // If the listing asks for a following page, it gets this "null" reply.
            client.Replies.Enqueue("null");
            var counts = new List<int>();

            NcaDirectoryList listing = new NcaHttpRequest(client).GetPeerDirectoryListing("anonymous", "phone", null, -1, -1, counts.Add);

            Assert.Empty(listing.Items);
            // The callback ran once, with 0, and nothing further was added after the "null" reply.
            Assert.Equal(new[] { 0 }, counts);
        }

        /// <summary>
        /// An HTTP server on a free local port that answers the requests in turn: with the next reply's status and body,
        /// or, where it is null, not at all.
        /// </summary>
        private static HttpListener Serve(params (int Status, string Body)?[] replies)
        {
            // Binding to port 0 lets the OS choose a free port; the probe is stopped so that
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var server = new HttpListener();
            // HttpListener requires each prefix to end with "/".
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // Requests are handled one at a time on a background task, so request n always gets
            // reply n.
            Task.Run(async () =>
            {
                foreach ((int Status, string Body)? reply in replies)
                {
                    HttpListenerContext context = await server.GetContextAsync();
                    // The request body is read to its end before answering.
                    new StreamReader(context.Request.InputStream).ReadToEnd();
                    // A null reply leaves the context unanswered and unclosed, so that client call
                    // gets no response; the loop then moves straight on to the next request.
                    if (reply != null)
                    {
                        byte[] body = System.Text.Encoding.UTF8.GetBytes(reply.Value.Body);
                        context.Response.StatusCode = reply.Value.Status;
                        // HttpListener needs the length set before the body is written.
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
            });
            // The caller disposes the listener, which also stops any wait that is still pending.
            return server;
        }

        [Fact]
        public void NcaRequestsWaitForTheirReplyAndReturnNoEarlierReplyAfterATimeout()
        {
            // Five requests in order: answered, silent, answered, silent, and then "deleted",
            // whose distinct body shows the last reply belongs to the DELETE.
            using (HttpListener server = Serve((200, "OK"), null, (200, "OK"), null, (200, "deleted")))
            {
                string url = server.Prefixes.Single();
                var client = new NcaHttpClient(2000);

                Assert.Equal("OK", client.RequestPost(url, "{}", null));
                // This POST gets no answer, so it must return something other than "OK".
                Assert.NotEqual("OK", client.RequestPost(url, "{}", null));
                // The next request receives its own "OK", not a late reply to the silent one.
                Assert.Equal("OK", client.RequestPut(url, "{}"));
                Assert.NotEqual("OK", client.RequestPut(url, "{}"));
                Assert.Equal("deleted", client.RequestDelete(url));
            }
        }
    }
}
