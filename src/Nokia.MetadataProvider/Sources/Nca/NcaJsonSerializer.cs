namespace Nokia.MetadataProvider.Sources.Nca {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Text;

    using Nokia.MetadataProvider.Utilities.Logging;

    using Windows.Data.Json;

    /// <summary>
    /// Converts between objects and JSON with DataContractJsonSerializer. For directory listings,
    /// it also gives each item a typed metadata object chosen by the listing's Type.
    /// </summary>
    internal class NcaJsonSerializer {
        #region Constants

        private static readonly Logger LOG = Logger.GetLogger(typeof(NcaJsonSerializer));

        #endregion Constants

        /// <summary>
        /// Serializes to json.
        /// </summary>
        /// <typeparam name="T">Type of the object to be serialized</typeparam>
        /// <param name="obj">The object.</param>
        /// <returns>Serialized json.</returns>
        public static string Serialize<T>(T obj) {
            // The runtime type is used rather than T, so a derived instance is written with its
            // own data members. A null obj throws here.
            var json = new DataContractJsonSerializer(obj.GetType());
            using (var writer = new MemoryStream()) {
                json.WriteObject(writer, obj);
                // DataContractJsonSerializer writes UTF-8 by default, so the buffer is decoded
                // with the same encoding.
                return Encoding.UTF8.GetString(writer.ToArray(), 0, (int)writer.Length);
            }
        }

        /// <summary>
        /// Deserializes from JSON.
        /// </summary>
        /// <typeparam name="T">The type of the target object</typeparam>
        /// <param name="json">The JSON.</param>
        /// <returns>Deserialized object</returns>
        public static T Deserialize<T>(string json) {
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(json))) {
                var serializer = new DataContractJsonSerializer(typeof(T));
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Returns the listing unchanged when it is null, has no items, or its Type is neither
        /// Pictures nor Videos. Otherwise each item's Meta is replaced by metadata parsed from its
        /// "meta" object in the raw JSON.
        /// </summary>
        public static NcaDirectoryList DeserializeDirectory(string jsonResponse) {
            NcaDirectoryList result = Deserialize<NcaDirectoryList>(jsonResponse);
            if (result == null || result.Items == null || result.Items.Count == 0) {
                return result;
            }

            // Files/Directories with Meta block
            JsonObject jsonResponseObj;
            bool parsed = JsonObject.TryParse(jsonResponse, out jsonResponseObj);

            // Determine the type of the Meta block (it is common to all files in the request result)
            MediaType mediaType;
            // Enum.TryParse is case-sensitive here, so Type must be exactly "Pictures" or
            // "Videos". A numeric string such as "1" also parses.
            if (!Enum.TryParse(result.Type, out mediaType) || mediaType == MediaType.Default) {
                return result;
            }

            IJsonValue jsonItemsValue = jsonResponseObj["items"];
            JsonArray jsonItemArray = jsonItemsValue.GetArray();
            // Raw JSON entries are matched to typed items by name. Only the first item with a
            // given name goes into the lookup, so every JSON entry with that name writes to that
            // one item.
            var itemDictionary = new Dictionary<string, NcaDirectoryListItem>(result.Items.Count);
            // NcaDirectoryListItem
            foreach (NcaDirectoryListItem item in result.Items) {
                if (!itemDictionary.Keys.Contains(item.Name)) {
                    itemDictionary.Add(item.Name, item);
                } else {
                    // duplicate Name in result.items
                }
            }
            // Parsing every item in the Json
            foreach (JsonObject jsonItem in jsonItemArray.Select(x => x.GetObject())) {
                // Every entry in "items" is expected to carry both "name" and an object-valued
                // "meta".
                string jsonItemName = jsonItem["name"].GetString();

                // Parsing a metaBlock of the item
                JsonObject metaBlock = jsonItem["meta"].GetObject();

                NcaDirectoryItemMetadata metadata;
                switch (mediaType) {
                    case MediaType.Pictures:
                        metaBlock.Stringify();
                        metadata = Deserialize<NcaDirectoryPictureMetadata>(metaBlock.Stringify());
                        break;
                    case MediaType.Videos:
                        metaBlock.Stringify();
                        metadata = Deserialize<NcaDirectoryVideoMetadata>(metaBlock.Stringify());
                        break;
                    default:
                        // It is better to return just empty instance
                        metadata = new NcaDirectoryItemMetadata();
                        break;
                }

                // Filling in the result collection
                NcaDirectoryListItem listItem = null;
                itemDictionary.TryGetValue(jsonItemName, out listItem);
                listItem.Meta = metadata;
            }

            return result;
        }

        /// <summary>
        /// Member names must match the listing's Type text. Default is the zero value and means no
        /// typed metadata.
        /// </summary>
        private enum MediaType {
            Default,
            Pictures,
            Videos
        }
    }
}
