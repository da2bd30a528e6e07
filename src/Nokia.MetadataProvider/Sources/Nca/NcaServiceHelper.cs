/*
 * Connects a local libnca server to the per-peer metadata sources and turns its notifications into
 * batches of MetadataChanges. StartNca configures and starts the server. The server-started
 * callback records the local identity, starts the local notification reader and schedules a
 * one-shot pull of the peer list. NotificationHandler splits each notification payload into lines
 * and routes them by type: device lines activate or deactivate phone peers, and media lines go to
 * DispatchProcessChanges. That method builds album-keyed change dictionaries on background tasks
 * and then either delivers them at once or buffers them for timed, count-limited flushes. State is
 * shared across calls: the static server, the static singleton, the static per-device reader map
 * and CurrentNcaPeers keyed by peer UUID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Windows.UI.Core;
using Windows.Data.Json;

using Nokia.MetadataProvider.Common;
using Nokia.MetadataProvider.Notifications;
using Nokia.MetadataProvider.Utilities.Logging;
using Nokia.MetadataProvider.Utilities;
using Nokia.MetadataProvider.Metadata;

namespace Nokia.MetadataProvider.Sources.Nca
{
    /// <summary>
    /// Implements the helper contract plus IDisposable, whose Dispose only releases the batching
    /// timer; one instance is normally reached through Instance and is discarded when the server
    /// shuts down.
    /// </summary>
    internal sealed class NcaServiceHelper : INcaServiceHelper,IDisposable
    {
        /// <summary>
        /// Chooses how DispatchProcessChanges expands a media notification: Common handles the
        /// single file or folder named, VideosOnly and AllContent handle the share-marker folders
        /// by walking or deleting whole content sets.
        /// </summary>
        private enum NotificationCategory
        {
            Common =0,
            VideosOnly,
            AllContent
        }

        /// <summary>
        /// Signature for a handler that takes one parsed common notification.
        /// </summary>
        private delegate void NotificationReceived(NcaNotificationCommon notification);

        /// <summary>
        /// Values of the "type" field that NotificationHandler switches on; any other value makes
        /// it throw NotSupportedException.
        /// </summary>
        private const string TypeDevicesDevice = "devices.device";
        private const string TypeMediaPictures = "media.pictures";
        /// <summary>
        /// Types prefixed with "_." carry rich metadata and are deserialized into the picture or
        /// video rich classes, which ProcessFileChanges later casts back to.
        /// </summary>
        private const string TypeMediaPicturesRich = "_.media.pictures";
        private const string TypeMediaVideos = "media.videos";
        private const string TypeMediaVideosRich = "_.media.videos";

        /// <summary>
        /// Exact directory names that act as share markers: a NEW or DEL directory notification
        /// with one of these names triggers whole-content handling instead of a single-folder
        /// change.
        /// </summary>
        private const string VideoShareIdentifier = ":Share Videos:";
        /// <summary>
        /// Matched only in IsAllContentShareFlag; unlike the video marker it is never stripped from
        /// paths.
        /// </summary>
        private const string AllShareIdentifier = ":Share Content:";


        /// <summary>
        /// Static logger shared by all instances.
        /// </summary>
        private static Logger LOG = Logger.GetLogger(typeof(NcaServiceHelper));
        /// <summary>
        /// Singleton slot filled lazily by Instance and set back to null in NcaServerShutdownEvent,
        /// so the next access after a shutdown builds a fresh helper.
        /// </summary>
        private static INcaServiceHelper _instance = null;
        /// <summary>
        /// Static so the server reference survives a reset of the singleton; StartNca assigns it
        /// and every later server call reads it through NcaService.
        /// </summary>
        private static libnca.NCAServer ncaServer = null;
        private static libnca.NCAServer NcaService
        {
            get { return ncaServer; }
            set { ncaServer = value; }
        }

        /// <summary>
        /// Set only by the server-started callback and cleared on shutdown; while true, StartNca
        /// does nothing and returns false.
        /// </summary>
        private bool isServiceStarted = false;
        /// <summary>
        /// One remote notification reader per peer UUID, shared by all instances;
        /// RegisterReaderForDevice refuses duplicates and shutdown stops and empties every entry.
        /// </summary>
        private static Dictionary<string, NcaNotificationReader> deviceNotificationMap = new Dictionary<string, NcaNotificationReader>();

        /// <summary>
        /// Peer sources keyed by UUID. It is null until the constructor receives a peer or the
        /// server starts, and null again after shutdown; most methods index it without a null
        /// check, so they rely on the server having started.
        /// </summary>
        private Dictionary<string, NcaPeerSource> CurrentNcaPeers { get; set; }

        /// <summary>
        /// Lazily creates a helper with no injected reader or peer; StartNca later supplies the
        /// real reader and the start callback fills CurrentNcaPeers.
        /// </summary>
        public static INcaServiceHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NcaServiceHelper();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Backing delegate for NotificationStateChangedEvent; NcaNotificationStateChangeHandler
        /// invokes it with each new reader state.
        /// </summary>
        private NotificationStateChangeHandler notificationStateChanged;
        /// <summary>
        /// Reader for the local device's own notifications; the constructor may inject one, but
        /// StartNca replaces it with a new NcaNotificationReader before starting the server.
        /// </summary>
        private INcaNotificationReader notificationReader;
        private NcaHttpClient ncaHttpClient = new NcaHttpClient();

        /// <summary>
        /// Only "%20" is decoded in notification paths, so "Summer%20Trip/a.jpg" becomes "Summer
        /// Trip/a.jpg"; other percent escapes stay as they are.
        /// </summary>
        private string blankSpaceEncode = "%20";
        private string blankSpaceDecode = " ";
        /// <summary>
        /// Batching limits: AggregateChanges flushes at once when the buffer reaches this many
        /// entries, otherwise the timer flushes after maxNotificationWaitTimeout.
        /// </summary>
        private int maxNotificationCount = 10;
        private int maxNotificationWaitTimeout = 2000;
        /// <summary>
        /// Invoked once by the server-started callback and then cleared, so it runs at most once
        /// per assignment.
        /// </summary>
        private DispatchedHandler pageNcaStartCallback;
        /// <summary>
        /// Mirrors the last state reported by the local notification reader.
        /// </summary>
        private bool notificationStarted = false;

        /// <summary>
        /// Boxed object used only as the lock target in ProcessNotifications, so a timer flush and
        /// a count-triggered flush cannot deliver to a peer at the same time.
        /// </summary>
        private object processingNotification = false;
        /// <summary>
        /// Buffer of pending changes for aggregated delivery; every add and drain locks the list
        /// itself.
        /// </summary>
        private List<MetadataChanges> _notifications = new List<MetadataChanges>();
        private List<MetadataChanges> Notifications { get { return _notifications; } }
        /// <summary>
        /// Peer of the most recent aggregated batch; the timer callback delivers the whole buffer
        /// to this peer.
        /// </summary>
        private string aggregatePeerUUID;
        
        /// <summary>
        /// One-shot timer that pulls the peer list shortly after the server starts; it is nulled
        /// when it fires.
        /// </summary>
        private Common.Timer deviceListTimer;
        /// <summary>
        /// Batching timer created by RestartTimer and cancelled by StopTimer when a flush finds
        /// nothing to deliver.
        /// </summary>
        private Common.Timer timer;

        /// <summary>
        /// Both arguments are optional. Passing a peer source seeds CurrentNcaPeers with it under
        /// its UUID, which stops the server-started callback from inserting LocalNca.
        /// </summary>
        internal NcaServiceHelper(INcaNotificationReader ncaNotificationReader = null, NcaPeerSource ncaPeerSource = null)
        {
            if (ncaNotificationReader != null)
            {
                notificationReader = ncaNotificationReader;
            }
            if (ncaPeerSource != null)
            {
                CurrentNcaPeers = new Dictionary<string, NcaPeerSource>();
                CurrentNcaPeers.Add(ncaPeerSource.NcaPeerUUID, ncaPeerSource);
            }
        }

        /// <summary>
        /// When true, DispatchProcessChanges routes results through AggregateChanges for batched
        /// delivery; when false each result goes straight to the peer's OnMetadataChanged.
        /// </summary>
        internal bool IsAggregateChangesEnabled { get; set; }

        /// <summary>
        /// Custom accessors update the backing delegate without a lock, using a compare-and-swap
        /// retry loop.
        /// </summary>
        private event NotificationStateChangeHandler NotificationStateChangedEvent
        {
            add
            {
                NotificationStateChangeHandler notificationStateChangeHandler = this.notificationStateChanged;
                NotificationStateChangeHandler tmpHandler;
                do
                {
                    tmpHandler = notificationStateChangeHandler;
                    // Delegate.Combine returns a new delegate and leaves tmpHandler unchanged, so
                    // a failed swap can simply retry with the freshly read value.
                    NotificationStateChangeHandler newHandler = (NotificationStateChangeHandler)Delegate.Combine(tmpHandler, value);
                    // CompareExchange stores newHandler only if the field still holds tmpHandler
                    // and returns what it found; a different value means another thread changed
                    // the field, and the loop repeats.
                    notificationStateChangeHandler = System.Threading.Interlocked.CompareExchange<NotificationStateChangeHandler>(ref this.notificationStateChanged, newHandler, tmpHandler);
                }
                while (notificationStateChangeHandler != tmpHandler);
            }
            remove
            {
                NotificationStateChangeHandler notificationStateChangeHandler = this.notificationStateChanged;
                NotificationStateChangeHandler tmpHandler;
                do
                {
                    tmpHandler = notificationStateChangeHandler;
                    // Same loop as add; Delegate.Remove yields null when the last handler is
                    // removed.
                    NotificationStateChangeHandler newHandler = (NotificationStateChangeHandler)Delegate.Remove(tmpHandler, value);
                    notificationStateChangeHandler = System.Threading.Interlocked.CompareExchange<NotificationStateChangeHandler>(ref this.notificationStateChanged, newHandler, tmpHandler);
                }
                while (notificationStateChangeHandler != tmpHandler);
            }
        }

        //switch between user_ids to associate with different users
        public string NcaUserName
        {
            // Read from NcaConfig on every access; StartNca passes it to the server and to each
            // reader.
            get { return NcaConfig.UserName; }
        }
        //return uniquie uuid associated with a user
        public string LocalDeviceUUID
        {
            // Asks the server each time, so it needs NcaService to be assigned by StartNca first.
            get { return NcaService.uuid(); }
        }

        // get notified as the nca server is up
        private void NcaServerStartedEvent()
        {
            // Marking started here, rather than in StartNca, means the flag reflects the server's
            // own start event.
            isServiceStarted = true;
            // Builds the arguments LocalNca receives in its started event from the config and the
            // server's UUID.
            ProximityArgs proximityArgs = new ProximityArgs();
            proximityArgs.UserName = NcaUserName;
            proximityArgs.LocalDeviceID = LocalDeviceUUID;
            proximityArgs.LocalPort = NcaConfig.LocalPort;
            proximityArgs.TabletName = NcaConfig.TabletName;
            proximityArgs.PeerDeviceType = NcaConfig.PeerDeviceType;

            // LocalNca gets its identity before it is used as a dictionary key below and before
            // the started event is raised.
            NcaPeerSource.LocalNca.NcaPeerUUID = LocalDeviceUUID;
            NcaPeerSource.LocalNca.NcaPeerName = NcaConfig.TabletName;
            EventArgs<ProximityArgs> args = new EventArgs<ProximityArgs>(proximityArgs);

            // A map seeded by the constructor is kept as is; otherwise the local source becomes
            // its first entry.
            if (CurrentNcaPeers == null)
            {
                CurrentNcaPeers = new Dictionary<string, NcaPeerSource>();
                CurrentNcaPeers.Add(NcaPeerSource.LocalNca.NcaPeerUUID, NcaPeerSource.LocalNca);
            }
            NcaPeerSource.LocalNca.RaiseNcaStartedEvent(this, args);

            // The callback is cleared after one call, so a later restart does not fire it again.
            if (pageNcaStartCallback != null)
            {
                pageNcaStartCallback.Invoke();
                pageNcaStartCallback = null;
            }
            // The reader created in StartNca receives the confirmed user and UUID before it starts
            // listening.
            notificationReader.SetUsername(NcaUserName);
            notificationReader.SetUUID(LocalDeviceUUID);
            notificationReader.Start();
            // Schedules deviceTimerCallback, which fetches the peer list once after the server is
            // up.
            deviceListTimer = new Common.Timer(deviceTimerCallback, deviceListTimer, 1000);
            LOG.Log(LogLevel.INFO, "Local Nca service started: " + NcaService.uuid());

        }

        /// <summary>
        /// Runs once per scheduling: it cancels and nulls the timer before fetching, so a repeated
        /// firing finds it null and does nothing.
        /// </summary>
        void deviceTimerCallback(Object state)
        {
            if (deviceListTimer != null)
            {
                deviceListTimer.Cancel();
                deviceListTimer = null;
                GetPeerList(NcaUserName);
            }            
        }

        /// <summary>
        /// Records the reader state before forwarding it, so notificationStarted is current when
        /// subscribers run.
        /// </summary>
        private void NcaNotificationStateChangeHandler(bool f_state)
        {
            notificationStarted = f_state;
            if (notificationStateChanged != null)
                notificationStateChanged(f_state);
        }

        /// <summary>
        /// Maps the tenth character of the system SKU (index 9) to a colour name. An SKU whose
        /// tenth character is "2" gives "Cyan Silk". A blank SKU, one too short for Substring (the
        /// exception is swallowed) or a character outside "0" to "3" gives "NoColor".
        /// </summary>
        private string GetTabletColor()
        {
            Dictionary<string, string> colorMap = null;
            colorMap = new Dictionary<string, string>();

            colorMap.Add("0", "Black Silk");
            colorMap.Add("1", "White Gloss");
            colorMap.Add("2", "Cyan Silk");
            colorMap.Add("3", "Red Gloss");

            Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation eas = new Windows.Security.ExchangeActiveSyncProvisioning.EasClientDeviceInformation();
            string SystemSKU = eas.SystemSku;
            string SystemSKUColorMark = string.Empty;

            try
            {
                if (!string.IsNullOrWhiteSpace(SystemSKU))
                {
                    SystemSKUColorMark = SystemSKU.Substring(9, 1);
                }
            }
            catch
            {
            }

            if (colorMap.ContainsKey(SystemSKUColorMark))
            {
                return colorMap[SystemSKUColorMark];
            }

            return "NoColor";
        }
        
        //start Nca service with reference to this current nca peer
        public async Task<bool> StartNca()
        {
            // Does nothing and returns false if the server-started callback has already run. The
            // body contains no await, so it runs entirely on the caller's thread.
            if (isServiceStarted == false)
            {
                try
                {
                    // The server reference is stored in the static field so the other members and
                    // later instances reuse it.
                    NcaService = libnca.NCAServer.getInstance();

                    // Configuration values are set before start() so the server starts with them.
                    NcaService.set_value("nca.proximity_discovery", "true");
                    NcaService.set_value("nca.peer_pairing_enabled", "true");
                    NcaService.set_value("nca.disable_local_pictures", "true");
                    NcaService.set_value("nca.disable_local_videos", "true");

                    // Takes the first host name containing ".local" and strips that suffix for the
                    // device name, so "Tablet-7.local" becomes "tablet-7". If there is no such
                    // name, hostName is null and the resulting exception makes the method return
                    // false.
                    IReadOnlyList<Windows.Networking.HostName> hostNames = Windows.Networking.Connectivity.NetworkInformation.GetHostNames();
                    Windows.Networking.HostName hostName = hostNames.FirstOrDefault(name => (name.DisplayName.Contains(".local")));
                    string ncdName = hostName.DisplayName.Replace(".local", "");
                    NcaService.set_value("user.ncd_name", ncdName.ToLower());
                    NcaService.set_value("user.ncd_color", GetTabletColor());
                    // Handlers are attached before start() so the started event cannot be missed.
                    NcaService.serverStartedEvent += NcaServerStartedEvent;
                    NcaService.serverShutdownEvent += NcaServerShutdownEvent;
                    // The user name is set on the server before the reader that uses it is
                    // created.
                    SetUserName(NcaUserName);
                    // LocalDeviceUUID is read from the server at this point; the reader's state
                    // and notification events are then wired to this helper.
                    notificationReader = new NcaNotificationReader(NcaUserName, LocalDeviceUUID, true);
                    ((NcaNotificationReader)notificationReader).StateChanged += new NotificationStateChangeHandler(NcaNotificationStateChangeHandler);
                    ((NcaNotificationReader)notificationReader).NotificationEvent += new NotificationHandler(NotificationHandler);

                    // A true result only means start() returned; the server reports that it is
                    // actually running through NcaServerStartedEvent.
                    NcaService.start();

                    return true;
                }
                catch
                {
                    // Any failure during configuration or start is reported only as false; no
                    // exception reaches the caller.
                    return false;
                }
            }
            return false;
        }

        public void StopNca()
        {
            // Stops the local reader and detaches its handlers; -= with new delegate instances
            // works because delegates compare equal by target and method. The shutdown handler
            // stays attached, so NcaServerShutdownEvent still runs after stop().
            notificationReader.Stop();
            ((NcaNotificationReader)notificationReader).StateChanged -= new NotificationStateChangeHandler(NcaNotificationStateChangeHandler);
            ((NcaNotificationReader)notificationReader).NotificationEvent -= new NotificationHandler(NotificationHandler);

            NcaService.serverStartedEvent -= NcaServerStartedEvent;
            NcaService.stop();
        }

        /// <summary>
        /// Returns early without any cleanup if LocalNca is null. Otherwise it raises the stopped
        /// event, detaches itself, stops every per-device reader and resets the peer map, the
        /// started flag and the singleton.
        /// </summary>
        private void NcaServerShutdownEvent()
        {
            if (NcaPeerSource.LocalNca == null) return;
            NcaPeerSource.LocalNca.RaiseNcaStoppedEvent(this, null);
            NcaService.serverShutdownEvent -= NcaServerShutdownEvent;

            if(deviceNotificationMap != null && deviceNotificationMap.Count > 0 )
            {
                // Keys is a live view of the map: each UnregisterReaderForDevice removes its key,
                // so the count drops until the loop ends, with ElementAt(0) always picking the
                // next remaining peer.
                Dictionary<string, NcaNotificationReader>.KeyCollection peerIdList = deviceNotificationMap.Keys;
                while(peerIdList.Count > 0)
                {
                    string f_peer_id = peerIdList.ElementAt(0);
                    UnregisterReaderForDevice(f_peer_id);
                }
                deviceNotificationMap.Clear();
            }

            // Peers are discarded; the next server-started event rebuilds the map with LocalNca.
            CurrentNcaPeers = null;
            isServiceStarted = false;
            // Clearing the singleton makes Instance build a new helper after this shutdown.
            _instance = null;
        }

        /// <summary>
        /// Does nothing if the peer already has a reader. The new reader uses the server's current
        /// user name and feeds NotificationHandler, the same entry point as the local reader; it is
        /// recorded only after Start returns.
        /// </summary>
        private void RegisterReaderForDevice(string f_peer_id)
        {
            if (deviceNotificationMap == null || deviceNotificationMap.ContainsKey(f_peer_id))
                return;

            NcaNotificationReader reader = new NcaNotificationReader(libnca.NCAServer.getInstance().username(), f_peer_id, true);
            reader.NotificationEvent += new NotificationHandler(NotificationHandler);
            reader.Start();
            deviceNotificationMap.Add(f_peer_id, reader);
        }

        /// <summary>
        /// Ignores unknown peers. Otherwise it detaches the handler and removes the entry before
        /// stopping the reader, so no further notifications from this reader reach
        /// NotificationHandler.
        /// </summary>
        private void UnregisterReaderForDevice(string f_peer_id)
        {
            if (deviceNotificationMap == null || deviceNotificationMap.Count == 0 || !deviceNotificationMap.ContainsKey(f_peer_id))
                return;

            NcaNotificationReader reader = deviceNotificationMap[f_peer_id];
            reader.NotificationEvent -= new NotificationHandler(NotificationHandler);
            deviceNotificationMap.Remove(f_peer_id);

            reader.Stop();
        }

        private void SetUserName(string f_user_name)
        {
            // Passes the name straight to the server; StartNca calls this before the server
            // starts.
            NcaService.set_username(f_user_name);
        }

        /// <summary>
        /// Starts a remote reader for the peer; repeated calls for the same UUID are ignored by
        /// RegisterReaderForDevice.
        /// </summary>
        public void ListenMediaEvents(INcaPeerSource source)
        {
            RegisterReaderForDevice(source.NcaPeerUUID);
        }
        /// <summary>
        /// Stops the peer's reader if one exists; the peer itself stays in CurrentNcaPeers.
        /// </summary>
        public void CancelListenMediaEvents(INcaPeerSource source)
        {
            UnregisterReaderForDevice(source.NcaPeerUUID);
        }

        private void AddDevice(NcaPeerListItem f_peer)
        {
            ActivateNcaPeer(f_peer);
        }

        private void RemoveDevice(NcaPeerListItem f_peer)
        {
            DeactivateNcaPeer(f_peer.UUID);
        }

        /// <summary>
        /// Ignores a null or unknown UUID, and deactivates the stored peer only when its own UUID
        /// is non-empty and equals the key.
        /// </summary>
        private void DeactivateNcaPeer(string uuid)
        {
            NcaPeerSource peer;
            if (uuid == null || !CurrentNcaPeers.TryGetValue(uuid, out peer))
                return;
            if (peer.NcaPeerUUID != null && peer.NcaPeerUUID.Length > 0 &&
                peer.NcaPeerUUID == uuid)
            {
                peer.DeactivateNcaPeer();
            }
        }

        /// <summary>
        /// A peer seen for the first time gets a new NcaPeerSource that is activated and stored; a
        /// known peer is re-activated with the fresh list item.
        /// </summary>
        private void ActivateNcaPeer(NcaPeerListItem peerItem)
        {
            NcaPeerSource currentPeer = null;
            if (!CurrentNcaPeers.TryGetValue(peerItem.UUID, out currentPeer))
            {
                NcaPeerSource peer = new NcaPeerSource();
                peer.ActivateNcaPeer(peerItem);
                CurrentNcaPeers.Add(peerItem.UUID, peer);
            }
            else
            {
                currentPeer.ActivateNcaPeer(peerItem);
            }
        }

        /// <summary>
        /// Pulls the peer list JSON from LocalNca and applies each phone entry. Unparseable text
        /// returns silently, and entries of any other device_type are skipped.
        /// </summary>
        private void GetPeerList(string user_id)
        {
            string peerListResult = NcaPeerSource.LocalNca.GetPeerList(user_id);
            JsonObject peerListObject = null;
            NcaPeerListItem serviceDevice = null;
            try
            {
                // A parse failure ends the whole update without touching any peer.
                peerListObject = JsonObject.Parse(peerListResult);
            }
            catch (Exception)
            {
                return;
            }

            JsonArray peerList = peerListObject.GetNamedArray("items");

            for (int index = 0; index < peerList.Count; index++)
            {
                JsonObject peerItem = peerList[index].GetObject();

                IJsonValue peerMetaValue = peerItem.GetNamedObject("meta");
                string peerUUID = peerItem.GetObject().GetNamedString("uuid");
                string peerPrivateIp = peerItem.GetObject().GetNamedString("private_ip");
                // Status is compared case-insensitively, so "ON" and "on" both count as online;
                // any other value counts as offline.
                bool peerStatus = (peerItem.GetObject().GetNamedString("status").ToLower().Equals("on")) ? true : false;
                string peerFriendlyName = peerItem.GetObject().GetNamedString("friendly_name");
                string peerHostName = peerItem.GetObject().GetNamedString("hostname");
                string peerMeta = peerMetaValue.GetObject().GetNamedString("pairing_status");

                string peerModel = peerItem.GetObject().GetNamedString("device_type");
                if (peerModel == "phone")
                {
                    serviceDevice = new NcaPeerListItem();
                    serviceDevice.Meta = new MetaMeta();

                    serviceDevice.UUID = peerUUID;
                    serviceDevice.PrivateIp = peerPrivateIp;
                    serviceDevice.Status = peerStatus ? NcaPeerMetadataStatus.ON : NcaPeerMetadataStatus.OFF;
                    serviceDevice.FriendlyName = peerFriendlyName;
                    serviceDevice.Hostname = peerHostName;
                    serviceDevice.Meta.PairingStatus = peerMeta;

                    // Online phones are activated and offline ones deactivated, as in
                    // DeviceNotificationHandler.
                    if (peerStatus)
                    {
                        AddDevice(serviceDevice);
                    }
                    else
                    {
                        RemoveDevice(serviceDevice);
                    }

                    // A peer whose pairing status is not "paired" loses its remote reader but
                    // stays activated if it is online.
                    if (peerMeta != NcaPeerPairingStatus.NcaPeerPairingStatusPaired)
                    {
                        UnregisterReaderForDevice(serviceDevice.UUID);
                    }
                }
            }

            string peerCount = peerListObject.GetNamedString("total");
        }

        /// <summary>
        /// Handles one device notification line. The whole object must parse and have a "type" of
        /// devices.device; otherwise it returns silently. Missing fields inside the payload are
        /// logged rather than thrown.
        /// </summary>
        internal void DeviceNotificationHandler(string content)
        {
            #region ValidateMessage
            bool isValidContent = false;
            JsonObject notificationInfo = null;
            try
            {
                notificationInfo = JsonObject.Parse(content);
            }
            catch (Exception)
            {
                return;
            }

            // Scans keys until "type" with the device value is found; GetString is only reached
            // for the "type" key, and a non-string value there throws and ends the handler.
            foreach (var notification in notificationInfo)
            {
                try
                {
                    if (notification.Key.Equals("type") && notification.Value.GetString().Equals(TypeDevicesDevice))
                    {
                        isValidContent = true;
                        break;
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }

            if (!isValidContent)
            {
                return;
            }
            #endregion

            try
            {
                NotifyUser("Device notification handler triggered for: "+ content, true);
                // Layout expected: top-level "status", "source" and "meta"; meta holds the peer
                // fields plus a nested "meta" with "pairing_status".
                IJsonValue metaValue = notificationInfo.GetNamedObject("meta");
                string status = notificationInfo.GetNamedString("status");
                string source = notificationInfo.GetNamedString("source");

                string peerUUID = metaValue.GetObject().GetNamedString("uuid");
                string peerPrivateIp = metaValue.GetObject().GetNamedString("private_ip");
                bool peerStatus = (metaValue.GetObject().GetNamedString("status").ToLower().Equals("on"))?true:false;
                string peerFriendlyName = metaValue.GetObject().GetNamedString("friendly_name");
                string peerHostName = metaValue.GetObject().GetNamedString("hostname");

                IJsonValue peerMetaValue = metaValue.GetObject().GetNamedObject("meta");
                string peerMeta = peerMetaValue.GetObject().GetNamedString("pairing_status");

                string peerModel = metaValue.GetObject().GetNamedString("device_type");
                if ( peerModel == "phone")
                {
                    // Skips a notification about this device that comes from another source. A
                    // notification about another peer, or one this device sent about itself, is
                    // processed.
                    if (!(peerUUID == libnca.NCAServer.getInstance().uuid() && source != libnca.NCAServer.getInstance().uuid()))
                    {
                        NcaPeerListItem serviceDevice = new NcaPeerListItem();
                        serviceDevice.Meta = new MetaMeta();

                        serviceDevice.UUID = peerUUID;
                        serviceDevice.PrivateIp = peerPrivateIp;
                        serviceDevice.Status = peerStatus ? NcaPeerMetadataStatus.ON : NcaPeerMetadataStatus.OFF;
                        serviceDevice.FriendlyName = peerFriendlyName;
                        serviceDevice.Hostname = peerHostName;
                        serviceDevice.Meta.PairingStatus = peerMeta;
                        // The top-level status is kept as the item's Operation.
                        serviceDevice.Operation = status;
                        if (peerStatus)
                        {
                            AddDevice(serviceDevice);
                        }
                        else
                        {
                            RemoveDevice(serviceDevice);
                        }

                        // As in GetPeerList, an unpaired peer loses its remote reader even while
                        // it stays activated.
                        if (peerMeta != NcaPeerPairingStatus.NcaPeerPairingStatusPaired)
                        {
                            UnregisterReaderForDevice(serviceDevice.UUID);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LOG.Error("DeviceNotificationHandler: " + ex.Message);
            }

        }

        /// <summary>
        /// Only logs at INFO with a fixed prefix.
        /// </summary>
        private void NotifyUser(string msg, bool isAvailable = true)
        {
            LOG.Log(LogLevel.INFO, "NcaMediaFactory: " + msg);
        }

        /// <summary>
        /// True for any DEL notification, whether it is a file or a directory.
        /// </summary>
        private bool IsFolderDelete(NcaNotificationMediaCommon notification)
        {
            return (notification.Status == "DEL");
        }

        /// <summary>
        /// Same test as IsFolderDelete: status DEL regardless of IsDir.
        /// </summary>
        private bool IsDelete(NcaNotificationMediaCommon notification)
        {
            return (notification.Status == "DEL");
        }

        /// <summary>
        /// Same DEL-only test as the two checks above.
        /// </summary>
        private bool IsVideoDelete(NcaNotificationMediaCommon notification)
        {
            return (notification.Status == "DEL");
        }

        /// <summary>
        /// A directory announced as NEW; used only for plain picture notifications.
        /// </summary>
        private bool IsFolderAdded(NcaNotificationMediaCommon notification)
        {
            return (notification.IsDir && notification.Status == "NEW");
        }

        private bool IsFileDelete(NcaNotificationMediaCommon notification)
        {
            return (!notification.IsDir && notification.Status == "DEL");
        }

        private bool IsFileAdded(NcaNotificationMediaCommon notification)
        {
            return (!notification.IsDir && notification.Status == "NEW");
        }

        /// <summary>
        /// Both NEW and EDIT count, so the rich handlers treat a newly added file and an edited one
        /// alike.
        /// </summary>
        private bool IsFileModified(NcaNotificationMediaCommon notification)
        {
            return (!notification.IsDir && (notification.Status == "NEW" || notification.Status == "EDIT"));
        }

        /// <summary>
        /// True only for a directory being added or removed whose name equals the video share
        /// marker exactly.
        /// </summary>
        private bool IsVideoShareFlag(NcaNotificationMediaCommon notification)
        {
            if (notification.IsDir && (notification.Status == "NEW" || notification.Status == "DEL"))
                return notification.Name == VideoShareIdentifier;
            else
                return false;
        }

        /// <summary>
        /// Same rule as IsVideoShareFlag, applied to the all-content marker.
        /// </summary>
        private bool IsAllContentShareFlag(NcaNotificationMediaCommon notification)
        {
            if (notification.IsDir && (notification.Status == "NEW" || notification.Status == "DEL"))
                return notification.Name == AllShareIdentifier;
            else
                return false;
        }
        
        /// <summary>
        /// Splits the payload on CRLF and handles each non-empty line as its own JSON notification.
        /// changes holds only the result of the last line that dispatched, and it is null if none
        /// did. A line of unknown type throws NotSupportedException and the remaining lines are not
        /// handled.
        /// </summary>
        internal async Task<List<MetadataChanges>> NotificationHandler(string notificationContent, string peer_uuid)
        {
            LOG.Log(LogLevel.INFO, "MediaNotificationHandler triggered\n\r" + notificationContent);
            // With StringSplitOptions.None, blank entries appear between consecutive separators;
            // the check below skips them.
            string[] notifications = notificationContent.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            List<MetadataChanges> changes = null;
            foreach (string notification in notifications)
            {
                if (string.IsNullOrEmpty(notification))
                    continue;

                NcaNotificationCommon notificationCommon = NcaJsonSerializer.Deserialize<NcaNotificationCommon>(notification);
                NcaNotificationMediaCommon notificationMediaCommon = null;
                // Each line is parsed both as the common header, to read Type, and as the media
                // form; the media cases parse it again into the type they need.
                notificationMediaCommon = NcaJsonSerializer.Deserialize<NcaNotificationMediaCommon>(notification);
                switch (notificationCommon.Type)
                {
                    case TypeDevicesDevice:
                        NotifyUser("Device notification received: " + notificationContent, true);
                        // Passes only the current line, while the log message above includes the
                        // whole payload.
                        DeviceNotificationHandler(notification);
                        break;
                    case TypeMediaPictures:
                        NotifyUser("Media notification received: " + notificationContent, true);
                        notificationMediaCommon = NcaJsonSerializer.Deserialize<NcaNotificationMediaCommon>(notification);
                        // For plain pictures, a share-marker change wins; otherwise deletions and
                        // new folders are handled. A plain NEW file is not handled here, since new
                        // files come through the rich types.
                        if (IsAllContentShareFlag(notificationMediaCommon))
                        {
                            changes = await DispatchProcessChanges(notificationMediaCommon, false, NotificationCategory.AllContent, peer_uuid);
                        }
                        else if (IsFolderDelete(notificationMediaCommon) || IsFileDelete(notificationMediaCommon) || IsFolderAdded(notificationMediaCommon))
                        {
                            changes = await DispatchProcessChanges(notificationMediaCommon, false, NotificationCategory.Common, peer_uuid);
                        }
                        break;
                    case TypeMediaVideos:
                        NotifyUser("Media notification received: " + notificationContent, true);
                        notificationMediaCommon = NcaJsonSerializer.Deserialize<NcaNotificationMediaCommon>(notification);
                        // For plain videos, the video share marker wins; otherwise only deletions
                        // are handled, so a new video folder produces no change.
                        if (IsVideoShareFlag(notificationMediaCommon))
                        {
                            changes = await DispatchProcessChanges(notificationMediaCommon, false, NotificationCategory.VideosOnly, peer_uuid);
                        }
                        else if (IsFolderDelete(notificationMediaCommon) || IsFileDelete(notificationMediaCommon))
                        {
                            changes = await DispatchProcessChanges(notificationMediaCommon, false, NotificationCategory.Common, peer_uuid);
                        }
                        break;
                    case TypeMediaPicturesRich:
                        NotifyUser("Media notification received: " + notificationContent, true);
                        // Rich lines are deserialized into their specific subclass so
                        // ProcessFileChanges can cast them back and copy the metadata.
                        notificationMediaCommon = NcaJsonSerializer.Deserialize<NcaPictureNotificationMediaRich>(notification);
                        if (IsFileModified(notificationMediaCommon))
                        {
							changes = await DispatchProcessChanges(notificationMediaCommon, true, NotificationCategory.Common, peer_uuid);
                        }
                        break;
                    case TypeMediaVideosRich:
                        NotifyUser("Media notification received: " + notificationContent, true);
                        notificationMediaCommon = NcaJsonSerializer.Deserialize<NcaVideoNotificationMediaRich>(notification);
                        if (IsFileModified(notificationMediaCommon))
                        {
                            changes = await DispatchProcessChanges(notificationMediaCommon, true, NotificationCategory.Common, peer_uuid);
                        }
                        break;
                    default:
                        throw new NotSupportedException("Unsupported notification type");
                }
            }
            return changes;
        }

        private bool IsLocalDevice(string deviceUUID)
        {
            return deviceUUID == LocalDeviceUUID;
        }

        /// <summary>
        /// Returns the last path segment, skipping one trailing slash: "a/b/c.jpg" gives "c.jpg",
        /// "a/b/" gives "b", and a null or empty path gives an empty string.
        /// </summary>
        private string GetLeafNode(string fullPath)
        {
            if (fullPath == null || fullPath.Length == 0)
                return String.Empty;

            char[] delimiter = new char[] { '/' };
            var splitted = fullPath.Split(delimiter);

            if (splitted[splitted.Length - 1] == String.Empty)
                return splitted[splitted.Length - 2];
            else
                return splitted[splitted.Length - 1];
        }

        /// <summary>
        /// Timer callback: drains the buffer and delivers it to the peer of the most recent
        /// aggregated batch.
        /// </summary>
        void ProcessNotifications(object state)
        {
            ProcessNotifications(CacheChanges(), aggregatePeerUUID);
        }

        /// <summary>
        /// Ignores unknown or unavailable peers and null lists. Otherwise it remembers the peer,
        /// makes sure the batching timer exists, appends under the buffer lock and flushes at once
        /// when the buffer reaches maxNotificationCount. Example: three batches of 4 leave 4, then
        /// 8, and on the third call 12 entries are delivered together.
        /// </summary>
        private void AggregateChanges(List<MetadataChanges> changes, string peer_uuid)
        {
            if (!CurrentNcaPeers.ContainsKey(peer_uuid))
                return;
            if (changes == null || !CurrentNcaPeers[peer_uuid].IsAvailable)
                return;

            aggregatePeerUUID = peer_uuid;
            RestartTimer();

            lock (_notifications)
                _notifications.AddRange(changes);
            if (_notifications.Count >= maxNotificationCount)
                ProcessNotifications(CacheChanges(), peer_uuid);
        }

        /// <summary>
        /// Copying and clearing under one lock means changes added meanwhile by AggregateChanges
        /// land in the next batch rather than being lost between the copy and the clear.
        /// </summary>
        private List<MetadataChanges> CacheChanges()
        {
            lock (_notifications)
            {
                var result = _notifications.ToList();
                _notifications.Clear();
                return result;
            }
        }

        /// <summary>
        /// Delivers a non-empty batch to the peer. An empty drain means nothing arrived since the
        /// last flush, so the batching timer is stopped and the next AggregateChanges creates a new
        /// one.
        /// </summary>
        private void ProcessNotifications(List<MetadataChanges> changes, string peer_uuid)
        {
            lock (processingNotification)
            {
                if (!CurrentNcaPeers.ContainsKey(peer_uuid))
                    return;
                if (changes.Count > 0)
                {
                    CurrentNcaPeers[peer_uuid].OnMetadataChanged(changes);
                }
                else
                {
                    StopTimer();
                }
            }
        }

        private void StopTimer()
        {
            if (timer != null)
            {
                timer.Cancel();
                timer = null;
            }
        }
        /// <summary>
        /// Creates a timer only when none exists or the current one reports Period -1. A running
        /// timer is left as is, so new batches do not push the flush further out.
        /// </summary>
        private void RestartTimer()
        {
            if (timer == null || timer.Period == -1)
            {
                timer = new Common.Timer(ProcessNotifications, _notifications, maxNotificationWaitTimeout);               
            }
        }
        
        /// <summary>
        /// Rejects items whose metadata has a zero width or height; items without metadata pass.
        /// </summary>
        public static bool IsValidDirectoryListItem(NcaDirectoryListItem item)
        {
            if (item.Meta != null)
            {
                if (item.Meta.Width == 0 || item.Meta.Height == 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects rich notifications whose metadata has a zero width or height; the first type
        /// test that matches decides, and non-rich notifications always pass.
        /// </summary>
        private static bool IsValidNotification(NcaNotificationMediaCommon notification)
        {
            if (notification is NcaNotificationMediaRich) 
            { 
                NcaNotificationMediaRich richNotification = notification as NcaNotificationMediaRich;
                if (richNotification.Meta != null && (richNotification.Meta.Width == 0 || richNotification.Meta.Height == 0)) 
                    return false;
            }
            else if (notification is NcaVideoNotificationMediaRich) 
            { 
                NcaVideoNotificationMediaRich videoNotification = notification as NcaVideoNotificationMediaRich;
                if (videoNotification.Meta != null && (videoNotification.Meta.Width == 0 || videoNotification.Meta.Height == 0)) 
                    return false;
            }
            else if (notification is NcaPictureNotificationMediaRich) 
            { 
                NcaPictureNotificationMediaRich pictureNotification = notification as NcaPictureNotificationMediaRich;
                if (pictureNotification.Meta != null && (pictureNotification.Meta.Width == 0 || pictureNotification.Meta.Height == 0)) 
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Turns one media notification into change lists for a known peer; for an unknown peer, an
        /// unrecognised status or no resulting entries it returns null. Each branch runs its
        /// processing on the thread pool and awaits it before going on, so the dictionaries are
        /// filled by one task at a time.
        /// </summary>
        private async Task<List<MetadataChanges>> DispatchProcessChanges(NcaNotificationMediaCommon notification, bool isRich, NotificationCategory category, string peer_uuid)
        {
            var changes = new Dictionary<string, MetadataChanges>();

            if (CurrentNcaPeers.ContainsKey(peer_uuid))
            {
                var added = new Dictionary<string, MetadataChanges>();
                var deleted = new Dictionary<string, MetadataChanges>();

                #region ChangeTypeBasedFiltering
                switch (notification.Status)
                {
                    case "NEW":
                        #region AddCases

                        // For the all-content marker the walk starts at the notification path with
                        // no album name, so the marker folder itself is not added as an album.
                        if (category == NotificationCategory.AllContent)
                        {
                            await Task.Run(() => 
                                {
                                    // notification.Source fills the peer_uuid parameter of
                                    // ProcessFolderChanges, so the walk and its lookups use the
                                    // sending peer's key from the notification.
                                    ProcessFolderChanges(added, ChangeType.Added, notification.Path, string.Empty, notification.Source, isRich);
                                });
                        }
                        else if (!notification.IsDir)
                        {
                            await Task.Run(() => 
                                {
                                    ProcessFileChanges(added, ChangeType.Added, notification, isRich, peer_uuid);
                                });
                        }
                        else if (category == NotificationCategory.VideosOnly)
                        {
                            await Task.Run(() =>
                            {
                                // The video-only walk passes isVideoOnly, which keeps folders out
                                // as album items and strips the video marker from listing paths.
                                ProcessFolderChanges(added, ChangeType.Added, notification.Path, string.Empty, notification.Source, isRich, true);
                            });
                        }
                        else
                        {
                            await Task.Run(() =>
                            {
                                // A normal folder is added as an album named after the
                                // notification and then walked for its contents.
                                ProcessFolderChanges(added, ChangeType.Added, notification.Path, notification.Name, notification.Source, isRich);
                            });
                        }
                        break;
                        #endregion
                    case "DEL":
                        #region DeleteCases
                        // Removing a share marker reports every file the peer holds in the
                        // matching set as deleted; each file is processed by its own awaited task,
                        // and each closure gets that iteration's fileInfo.
                        if (category == NotificationCategory.AllContent)
                        {
                            foreach (var fileInfo in CurrentNcaPeers[peer_uuid].RootFiles)
                            {
                                await Task.Run(() =>
                                {
                                    ProcessChanges(deleted, ChangeType.Deleted, fileInfo.FilePath, fileInfo.FileName, isRich, peer_uuid);
                                });
                            }
                        }
                        else if (category == NotificationCategory.VideosOnly)
                        {
                            foreach (var fileInfo in CurrentNcaPeers[peer_uuid].VideoFiles)
                            {
                                await Task.Run(() =>
                                {
                                    ProcessChanges(deleted, ChangeType.Deleted, fileInfo.FilePath, fileInfo.FileName, isRich, peer_uuid);
                                });
                            }
                        }
                        else
                        {
                            await Task.Run(() =>
                            {
                                // A single deletion: files become deleted items and directories
                                // become deleted album entries.
                                ProcessChanges(deleted, ChangeType.Deleted, notification, isRich, peer_uuid);
                            });
                        }
                        break;
                        #endregion
                    case "EDIT":
                        #region ModifyCases
                        // EDIT mirrors the NEW branches with ChangeType.Modified and collects into
                        // the same added dictionary.
                        if (category == NotificationCategory.AllContent)
                        {
                            await Task.Run(() =>
                            {
                                ProcessFolderChanges(added, ChangeType.Modified, notification.Path, string.Empty, notification.Source, isRich);
                            });
                        }
                        else if (!notification.IsDir)
                        {
                            await Task.Run(() =>
                            {
                                ProcessFileChanges(added, ChangeType.Modified, notification, isRich, peer_uuid);
                            });
                        }
                        else if (category == NotificationCategory.VideosOnly)
                        {
                            await Task.Run(() =>
                            {
                                ProcessFolderChanges(added, ChangeType.Modified, notification.Path, string.Empty, notification.Source, isRich, true);
                            });
                        }
                        else
                        {
                            await Task.Run(() =>
                            {
                                ProcessFolderChanges(added, ChangeType.Modified, notification.Path, notification.Name, notification.Source, isRich);
                            });
                        }
                        break;
                        #endregion
                }
                #endregion

                #region ProcessingAggregatedChanges

                // Lists added entries first, then deleted ones; for example 2 album groups added
                // and 1 deleted give a list of 3. The list is returned whether it was buffered or
                // delivered at once.
                var totalCount = added.Count + deleted.Count + changes.Count;
                if (totalCount > 0)
                {
                    List<MetadataChanges> listContent = new List<MetadataChanges>(totalCount);
                    listContent.AddRange(added.Values);
                    listContent.AddRange(deleted.Values);
                    listContent.AddRange(changes.Values);
                    if (IsAggregateChangesEnabled)
                        AggregateChanges(listContent, peer_uuid);
                    else
                        CurrentNcaPeers[peer_uuid].OnMetadataChanged(listContent);
                    return listContent;
                }

                #endregion
            }
            return null;
        }

        /// <summary>
        /// A path counts as root when PathUtil reduces it to an empty NCA path.
        /// </summary>
        private bool IsRootPath(string path)
        {
            return PathUtil.GetNcaPath(path).Length == 0;
        }

        /// <summary>
        /// Adds one file to the change group of its album. Notifications whose rich metadata has a
        /// zero size, and unknown peers, are skipped. The first file seen for an album creates the
        /// group with a new album, and rich metadata is copied into a directory-listing shape so
        /// MakeItem handles it like a listed file.
        /// </summary>
        private void ProcessFileChanges(Dictionary<string, MetadataChanges> changes, ChangeType type, NcaNotificationMediaCommon notification, bool isRich, string peer_uuid)
        {
            if (!IsValidNotification(notification))
                return;

            if (!CurrentNcaPeers.ContainsKey(peer_uuid))
                return;

            // The decoded path is used to find the album and the leaf name, while the item and
            // cache keep the raw notification path.
            var notificationPath = notification.Path.Replace(blankSpaceEncode, blankSpaceDecode);
            var mediaName = GetLeafNode(notification.Path.Replace(blankSpaceEncode, blankSpaceDecode));

            var albumPath = CurrentNcaPeers[peer_uuid].GetProxyAlbumPath(notificationPath);

            MetadataChanges metadataChanges;
            Album parent = null;
            if (!changes.TryGetValue(albumPath, out metadataChanges))
            {
                parent = CurrentNcaPeers[peer_uuid].MakeAlbum(albumPath, string.Empty, DateTime.Now);
                metadataChanges = new MetadataChanges(parent, type, new List<Media>());
                changes[albumPath] = metadataChanges;
            }

            Media item = null;
            NcaDirectoryListItem newItem = new NcaDirectoryListItem();
            newItem.Name = notification.Name;
            newItem.Path = notification.Path;

            if (!notification.IsDir)
            {
                if (type == ChangeType.Added || type == ChangeType.Modified)
                {
                    // Added and modified files are recorded in the peer's cache list before the
                    // item is built.
                    CurrentNcaPeers[peer_uuid].UpdateCacheList(newItem.Path, newItem.Name);
                }                                

                if (type == ChangeType.Added || type == ChangeType.Modified)
                {
                    if (isRich)
                    {
                        if (notification.Type == TypeMediaPicturesRich)
                        {
                            // The cast relies on NotificationHandler having deserialized this type
                            // string into NcaPictureNotificationMediaRich.
                            NcaPictureNotificationMediaRich notificationPictureMediaRich = (NcaPictureNotificationMediaRich)notification;
                            var metadata = new NcaDirectoryPictureMetadata();
                            metadata.CameraManufacturer = notificationPictureMediaRich.Meta.CameraManufacturer;
                            metadata.CameraModel = notificationPictureMediaRich.Meta.CameraModel;
                            metadata.Height = notificationPictureMediaRich.Meta.Height;
                            metadata.Width = notificationPictureMediaRich.Meta.Width;
                            metadata.Tags = notificationPictureMediaRich.Meta.Tags;
                            metadata.Rating = notificationPictureMediaRich.Meta.Rating;
                            metadata.Size = notificationPictureMediaRich.Meta.Size;
                            metadata.Date = notificationPictureMediaRich.Meta.Date;
                            metadata.ThumbUrl = notificationPictureMediaRich.Meta.ThumbUrl;
                            metadata.ResizeUrl = notificationPictureMediaRich.Meta.ResizeUrl;
                            metadata.Latitude = notificationPictureMediaRich.Meta.Latitude;
                            metadata.Longitude = notificationPictureMediaRich.Meta.Longitude;
                            metadata.Date = notificationPictureMediaRich.Meta.Date;
                            newItem.Meta = metadata;
                        }
                        else if (notification.Type == TypeMediaVideosRich)
                        {
                            // Same as the picture branch, plus Duration; the cast relies on the
                            // video rich deserialization done in NotificationHandler.
                            NcaVideoNotificationMediaRich notificationVideoMediaRich = (NcaVideoNotificationMediaRich)notification;
                            var metadata = new NcaDirectoryVideoMetadata();
                            metadata.CameraManufacturer = notificationVideoMediaRich.Meta.CameraManufacturer;
                            metadata.CameraModel = notificationVideoMediaRich.Meta.CameraModel;
                            metadata.Height = notificationVideoMediaRich.Meta.Height;
                            metadata.Width = notificationVideoMediaRich.Meta.Width;
                            metadata.Tags = notificationVideoMediaRich.Meta.Tags;
                            metadata.Rating = notificationVideoMediaRich.Meta.Rating;
                            metadata.Size = notificationVideoMediaRich.Meta.Size;
                            metadata.Date = notificationVideoMediaRich.Meta.Date;
                            metadata.ThumbUrl = notificationVideoMediaRich.Meta.ThumbUrl;
                            metadata.ResizeUrl = notificationVideoMediaRich.Meta.ResizeUrl;
                            metadata.Latitude = notificationVideoMediaRich.Meta.Latitude;
                            metadata.Longitude = notificationVideoMediaRich.Meta.Longitude;
                            metadata.Date = notificationVideoMediaRich.Meta.Date;
                            metadata.Duration = notificationVideoMediaRich.Meta.Duration;
                            newItem.Meta = metadata;
                        }
                    }
                }

                // Items for which MakeItem returns null are left out of the group.
                item = CurrentNcaPeers[peer_uuid].MakeItem(newItem, false, parent, mediaName, String.Empty);
                if (item != null)
                    metadataChanges.ChangedMetadata.Add(item);
            }
        }

        /// <summary>
        /// Adds one file, given by path and name, to its album's change group. Used for bulk
        /// deletes of known root or video files; the root path maps to the peer's RootAlbum and
        /// other paths to a new album.
        /// </summary>
        private void ProcessChanges(Dictionary<string, MetadataChanges> changes, ChangeType type, string path, string name, bool isRich, string peer_uuid)
        {
            if (!CurrentNcaPeers.ContainsKey(peer_uuid))
                return;

            path = path.Replace(blankSpaceEncode, blankSpaceDecode);
            var mediaName = GetLeafNode(path.Replace(blankSpaceEncode, blankSpaceDecode));

            var albumPath = CurrentNcaPeers[peer_uuid].GetProxyAlbumPath(path);

            MetadataChanges metadataChanges;
            Album parent = null;
            if (!changes.TryGetValue(albumPath, out metadataChanges))
            {
                if (IsRootPath(albumPath))
                    parent = CurrentNcaPeers[peer_uuid].RootAlbum;
                else
                    parent = CurrentNcaPeers[peer_uuid].MakeAlbum(albumPath, string.Empty, DateTime.Now);
                metadataChanges = new MetadataChanges(parent, type, new List<Media>());
                changes[albumPath] = metadataChanges;
            }

            Media item = null;
            NcaDirectoryListItem newItem = new NcaDirectoryListItem();
            newItem.Name = name;
            newItem.Path = path;
            item = CurrentNcaPeers[peer_uuid].MakeItem(newItem, false, parent, mediaName, String.Empty);
            if (item != null)
                metadataChanges.ChangedMetadata.Add(item);
        }

        /// <summary>
        /// Reports a folder change and everything under it, bracketed by the peer's fetch-started
        /// and fetch-completed calls. With a non-empty albumName the folder itself is added as an
        /// album item in its parent's group, unless isVideoOnly; with an empty name only its
        /// contents are reported.
        /// </summary>
        private void ProcessFolderChanges(Dictionary<string, MetadataChanges> changes, ChangeType type, string path, string albumName, string peer_uuid, bool isRich, bool isVideoOnly = false)
        {
            if (!CurrentNcaPeers.ContainsKey(peer_uuid))
                return;

            CurrentNcaPeers[peer_uuid].OnFetchDirectoryStarted();

            path = path.Replace(blankSpaceEncode, blankSpaceDecode);
            var notificationPath = path;
            var folderName = GetLeafNode(notificationPath);
            var albumPath = CurrentNcaPeers[peer_uuid].GetProxyAlbumPath(notificationPath);

            MetadataChanges metadataChanges;
            Album parent = null;
            if (albumName.Length > 0)
            {
                if (!changes.TryGetValue(albumPath, out metadataChanges))
                {
                    if (IsRootPath(albumPath))
                        parent = CurrentNcaPeers[peer_uuid].RootAlbum;
                    else
                        parent = CurrentNcaPeers[peer_uuid].MakeAlbum(albumPath, string.Empty, DateTime.Now);
                    metadataChanges = new MetadataChanges(parent, type, new List<Media>());
                    changes[albumPath] = metadataChanges;
                }

                Media item = null;
                NcaDirectoryListItem newItem = new NcaDirectoryListItem();
                newItem.Name = albumName;

                if (!isVideoOnly)
                {
                    item = CurrentNcaPeers[peer_uuid].MakeAlbum(albumPath, albumName, DateTime.Now);
                    metadataChanges.ChangedMetadata.Add(item);
                }
            }

            // ProcessSubFolderChanges calls back here for each subdirectory, so the recursion
            // follows the folder tree and each nested folder raises its own started and completed
            // pair.
            ProcessSubFolderChanges(changes, type, notificationPath, albumName, peer_uuid, isRich, isVideoOnly);            

            CurrentNcaPeers[peer_uuid].OnFetchDirectoryCompleted();
        }

        /// <summary>
        /// Lists one folder through the peer and adds its files to that folder's change group,
        /// recursing into ProcessFolderChanges for subdirectories. Files are cached and made with
        /// no parent and with the peer UUID as the last MakeItem argument.
        /// </summary>
        private void ProcessSubFolderChanges(Dictionary<string, MetadataChanges> changes, ChangeType type, string path, string albumName, string peer_uuid, bool isRich, bool isVideoOnly = false)
        {
            if (!CurrentNcaPeers.ContainsKey(peer_uuid))
                return;

            path = path.Replace(blankSpaceEncode, blankSpaceDecode);
            // A trailing slash is ensured before the album name is appended, so "photos" with
            // album "trip" is mapped as "photos/" and then becomes that mapped path plus "trip".
            path = path.EndsWith("/") ? path : path + "/";
            path = CurrentNcaPeers[peer_uuid].GetProxyAlbumPath(path);

            var notificationPath = path + albumName;
            // The listing request uses the NCA-relative path with the video share marker removed.
            var relativePath = PathUtil.GetNcaPath(notificationPath).Replace(VideoShareIdentifier, string.Empty);

            var albumPath = CurrentNcaPeers[peer_uuid].GetProxyAlbumPath(notificationPath);

            MetadataChanges metadataChanges;
            Album parent = null;
            if (!changes.TryGetValue(albumPath, out metadataChanges))
            {
                if (IsRootPath(albumPath))
                    parent = CurrentNcaPeers[peer_uuid].RootAlbum;
                else
                    parent = CurrentNcaPeers[peer_uuid].MakeAlbum(path, albumName, DateTime.Now);
                metadataChanges = new MetadataChanges(parent, type, new List<Media>());
                changes[albumPath] = metadataChanges;
            }

            Media item = null;
            int offset = -1;
            // The peer's OnChildFilesChanged is passed to the listing call as its child-files
            // callback; a null listing adds nothing.
            NcaDirectoryList peerList = CurrentNcaPeers[peer_uuid].FetchDirectoryListing(NcaUserName, peer_uuid, relativePath, offset, offset, isVideoOnly, new NcaHttpRequest.OnChildFilesChangedDelegate(CurrentNcaPeers[peer_uuid].OnChildFilesChanged));

            if (peerList != null)
            {
                for (int j = 0; j < peerList.Items.Count; j++)
                {
                    if (!peerList.Items[j].IsDir)
                    {
                        CurrentNcaPeers[peer_uuid].UpdateCacheList(peerList.Items[j].Path, peerList.Items[j].Name);

                        item = CurrentNcaPeers[peer_uuid].MakeItem(peerList.Items[j], false, null, albumName, peer_uuid);
                        if (item != null)
                            metadataChanges.ChangedMetadata.Add(item);
                    }
                    else
                    {
                        // Each subdirectory is walked with its own path and name, so its album
                        // item and files go into their own groups in the same dictionary.
                        ProcessFolderChanges(changes, type, peerList.Items[j].Path, peerList.Items[j].Name, peer_uuid, isRich, isVideoOnly);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one deleted or changed entry from a notification to its album's group: a file
        /// becomes a media item, and a directory becomes an album built from the decoded path and
        /// notification name.
        /// </summary>
        private void ProcessChanges(Dictionary<string, MetadataChanges> changes, ChangeType type, NcaNotificationMediaCommon notification, bool isRich, string peer_uuid)
        {
            if (!CurrentNcaPeers.ContainsKey(peer_uuid))
                return;

            var notificationPath = notification.Path.Replace(blankSpaceEncode, blankSpaceDecode);
            var mediaName = GetLeafNode(notification.Path.Replace(blankSpaceEncode, blankSpaceDecode));

            var albumPath = CurrentNcaPeers[peer_uuid].GetProxyAlbumPath(notificationPath);

            MetadataChanges metadataChanges;
            Album parent = null;
            if (!changes.TryGetValue(albumPath, out metadataChanges))
            {

                if (IsRootPath(albumPath))
                {
                    parent = CurrentNcaPeers[peer_uuid].RootAlbum;
                }
                else
                {
                    parent = CurrentNcaPeers[peer_uuid].MakeAlbum(albumPath, string.Empty, DateTime.Now);
                }
                metadataChanges = new MetadataChanges(parent, type, new List<Media>());
                changes[albumPath] = metadataChanges;
            }

            Media item = null;
            if (!notification.IsDir)
            {
                NcaDirectoryListItem newItem = new NcaDirectoryListItem();
                newItem.Name = notification.Name;
                newItem.Path = notification.Path;                
                item = CurrentNcaPeers[peer_uuid].MakeItem(newItem, false, parent, mediaName, String.Empty);
                if (item != null)
                    metadataChanges.ChangedMetadata.Add(item);
            }
            else if(notification.IsDir)
            {
                item = CurrentNcaPeers[peer_uuid].MakeAlbum(notificationPath, notification.Name, DateTime.Now);
                metadataChanges.ChangedMetadata.Add(item);
            }

           
        }

        /// <summary>
        /// Public wrapper that deactivates the peer; it stays in CurrentNcaPeers and keeps any
        /// remote reader.
        /// </summary>
        public void RemoveCurrentDevice(string uuid)
        {
            DeactivateNcaPeer(uuid);
        }

        /// <summary>
        /// Releases only the batching timer; the peer-list timer, the readers and the server are
        /// left as they are.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
                timer.Dispose();
        }
    }
}
