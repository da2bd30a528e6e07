/*
 * Base class that drives a ChunkedHttpReaderImpl from libnca and turns its ActionEvent,
 * CanceledEvent and StateChangedEvent into overridable hooks. A subclass passes its name, HTTP
 * method, host and port to the protected constructor and adds headers with AddHeader. It then
 * calls ReaderStart, which sets the URL and body before starting the implementation, and
 * CancelReader stops it.
 */
namespace Nokia.MetadataProvider.Sources.Nca {
    using libnca;


    internal class NcaChunkedHttpReader {
        private enum ChunkedReaderState {
            eReaderStateNone,
            eReaderStateHttpResponse,
            eReaderStateChunkResponse
        };

        protected string DerivedClassName { get; set; }

        protected ChunkedHttpReaderImpl ChunkedHttpReaderImpl { get; set; }

        protected NcaChunkedHttpReader(string derived_name, string f_method, string f_hostname, int f_port) {
            this.ChunkedHttpReaderImpl = new ChunkedHttpReaderImpl(derived_name, f_method, f_hostname, f_port);

            this.ChunkedHttpReaderImpl.ActionEvent += this.ReaderAction;
            this.ChunkedHttpReaderImpl.CanceledEvent += this.ReaderCanceled;
            this.ChunkedHttpReaderImpl.StateChangedEvent += this.ReaderStateChanged;
        }

        protected void AddHeader(string f_name, string f_value) {
            this.ChunkedHttpReaderImpl.setHeader(f_name, f_value);
        }

        protected void ReaderStart(string f_url) {
            this.ReaderStart(f_url, null);
        }

        /// <summary>
        /// URL and content are set before start() so the run uses them; the one-argument overload
        /// passes null content.
        /// </summary>
        protected void ReaderStart(string f_url, string f_content) {
            this.ChunkedHttpReaderImpl.setUrl(f_url);
            this.ChunkedHttpReaderImpl.setContent(f_content);

            this.ChunkedHttpReaderImpl.start();
        }

        protected void CancelReader() {
            this.ChunkedHttpReaderImpl.stop();
        }

        protected bool isRunning() {
            return this.ChunkedHttpReaderImpl.isRunning();
        }

        /// <summary>
        /// Empty default; receives each content string the implementation raises through
        /// ActionEvent.
        /// </summary>
        protected virtual void ReaderAction(string f_content) {
        }

        protected virtual void ReaderCanceled() {
        }

        /// <summary>
        /// Receives the connected flag that the implementation raises through StateChangedEvent.
        /// </summary>
        protected virtual void ReaderStateChanged(bool f_connected) {
        }

        private delegate void ChunkedReaderStateChangeHandler(bool f_connected);
    }
}
