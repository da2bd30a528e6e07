/*
 * Keeps a long-lived chunked HTTP POST open to a local service on port 9000, subscribing to device
 * and media events for one user and device, and hands each received chunk to NotificationEvent
 * along with the device id. Changing the user, device or detail flag cancels the running reader.
 * When cancellation is reported through ReaderCanceled, the request is posted again with the
 * current values, but only if the link was connected. Stop sets a flag so that cancellation is
 * final, and Start clears it.
 */
using Windows.Data.Json;


namespace Nokia.MetadataProvider.Sources.Nca
{
	internal class NcaNotificationReader : NcaChunkedHttpReader, INcaNotificationReader
	{

		public event NotificationHandler NotificationEvent;
		public event NotificationStateChangeHandler StateChanged;

		private string _username;
		private string _uuid;
		private bool _detailed;
		private bool _connected;
		/// <summary>
		/// Tells a deliberate Stop apart from a cancel that is meant to reconnect with new
		/// settings.
		/// </summary>
		private bool shutdown;

		public NcaNotificationReader(string username, string uuid, bool detailed) : base("NotificationReader", "POST", "localhost", 9000)
		{
			_detailed = detailed;
			_username = username;
			_uuid = uuid;
			AddHeader("Content-Type", "application/json; charset=utf-8");
			_connected = false;

		}

		public void SetUsername(string username)
		{
			_username = username;
			if (isRunning())
			{
				CancelReader();
			}
		}

		public void SetUUID(string uuid)
		{
			_uuid = uuid;
			if (isRunning())
			{
				CancelReader();
			}
		}

		public void SetDetailed(bool detailed)
		{
			_detailed = detailed;
			CancelReader();
		}

		public bool IsConnected()
		{
			return _connected;
		}

		/// <summary>
		/// For user "ann" and uuid "d1" this gives "/api/v1.0/users/ann/devices/d1/Notification".
		/// </summary>
		private string GenerateNotificationURL(string username, string uuid)
		{
			string url = "/api/v1.0/users/";
			url += username;
			url += "/devices/";
			url += uuid;
			url += "/Notification";
			return url;
		}

		/// <summary>
		/// Builds a two-item array: a devices subscription and a media subscription with "details".
		/// Flags are sent as strings, and bool.ToString() gives "True" or "False".
		/// </summary>
		private string GenerateNotificationContent(bool detailed)
		{
			JsonArray data = new JsonArray();
			JsonObject dataitem = new JsonObject();
			JsonObject dataitemcontent = new JsonObject();

			//Devices
			dataitemcontent.Add("types", JsonValue.CreateStringValue("*"));
			dataitemcontent.Add("subscribe", JsonValue.CreateStringValue("true"));
			dataitemcontent.Add("sub_types", JsonValue.CreateStringValue("*"));
			dataitem.Add("event", JsonValue.CreateStringValue("devices"));
			dataitem.Add("data", dataitemcontent);

			data.Add(dataitem);

			//Media
			dataitemcontent = new JsonObject();
			dataitem = new JsonObject();
			dataitemcontent.Add("types", JsonValue.CreateStringValue("*"));
			dataitemcontent.Add("subscribe", JsonValue.CreateStringValue("true"));
			dataitemcontent.Add("sub_types", JsonValue.CreateStringValue("*"));
			dataitemcontent.Add("details", JsonValue.CreateStringValue( detailed.ToString()));
			dataitem.Add("event", JsonValue.CreateStringValue("media"));
			dataitem.Add("data", dataitemcontent);

			data.Add(dataitem);
			return data.Stringify();
		}

		protected override void ReaderAction(string content)
		{
			if (NotificationEvent != null)
				NotificationEvent(content, _uuid);
		}

		//This is where we restart the connection, if the reader has been cancelled...
		protected override void ReaderCanceled()
		{
			if (shutdown)
			{
				return;
			}
			// A cancel while disconnected does not restart the reader. Listeners see
			// StateChanged(false) before the new request starts.
			if (_connected == true)
			{
				_connected = false;
				if (StateChanged != null)
					StateChanged(false);

				ReaderStart(GenerateNotificationURL(_username, _uuid), GenerateNotificationContent(_detailed));
			}
		}

		public void Start()
		{
			shutdown = false;
			ReaderStart(GenerateNotificationURL(_username, _uuid), GenerateNotificationContent(_detailed));
		}

		public void Stop()
		{
			shutdown = true;
			CancelReader();
		}

		protected override void ReaderStateChanged(bool isConnected)
		{
			// Stored so that IsConnected and ReaderCanceled can decide whether to reconnect.
			_connected = isConnected;
			if (StateChanged != null)
				StateChanged(isConnected);
		}
	}
}
