// Part of the libnca stand-in (see NCAServer.cs), shared with the online services stand-in: reads the dimensions (and a video's duration) that a media file's
// header holds: JPEG (its start of frame, and the camera and GPS position in its Exif), PNG, GIF, and MP4/MOV/3GP
// (the movie and track headers).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;

namespace libnca
{
    internal static class MediaHeader
    {
        /// <summary>
        /// Adds width and height (and duration, h:mm:ss; orientation, camera_manufacturer, camera_model, date_taken,
        /// latitude, longitude) to meta where the header holds them.
        /// </summary>
        public static void Read(Stream stream, JsonObject meta)
        {
            byte[] start = new byte[24];
            int count = stream.Read(start, 0, start.Length);
            if (count >= 4 && start[0] == 0xFF && start[1] == 0xD8)
            {
                ReadJpeg(stream, meta);
            }
            else if (count >= 24 && start[1] == 'P' && start[2] == 'N' && start[3] == 'G')
            {
                SetSize(meta, BigEndian(start, 16, 4), BigEndian(start, 20, 4));
            }
            else if (count >= 10 && start[0] == 'G' && start[1] == 'I' && start[2] == 'F')
            {
                SetSize(meta, (uint)(start[6] | start[7] << 8), (uint)(start[8] | start[9] << 8));
            }
            else if (count >= 8 && Encoding.ASCII.GetString(start, 4, 4) == "ftyp")
            {
                stream.Position = 0;
                ReadBoxes(stream, stream.Length, meta);
            }
        }

        private static void SetSize(JsonObject meta, uint width, uint height)
        {
            meta["width"] = width;
            meta["height"] = height;
        }

        private static uint BigEndian(byte[] data, int offset, int length)
        {
            uint value = 0;
            for (int i = 0; i < length; i++)
            {
                value = value << 8 | data[offset + i];
            }
            return value;
        }

        private static byte[] ReadBytes(Stream stream, int length)
        {
            byte[] data = new byte[length];
            stream.ReadExactly(data, 0, length);
            return data;
        }

        // Segments from after SOI up to a start of frame (SOF0-SOF15 but DHT, JPG and DAC): height, then width
        private static void ReadJpeg(Stream stream, JsonObject meta)
        {
            stream.Position = 2;
            while (stream.Position + 4 <= stream.Length)
            {
                byte[] marker = ReadBytes(stream, 4);
                if (marker[0] != 0xFF)
                {
                    return;
                }
                byte code = marker[1];
                int length = (int)BigEndian(marker, 2, 2);
                if (code == 0xE1)
                {
                    byte[] segment = ReadBytes(stream, length - 2);
                    if (segment.Length > 14 && Encoding.ASCII.GetString(segment, 0, 6) == "Exif\0\0")
                    {
                        try
                        {
                            ReadExif(new ArraySegment<byte>(segment, 6, segment.Length - 6).ToArray(), meta);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            // a malformed Exif: what was read stays
                        }
                    }
                    continue;
                }
                if (code >= 0xC0 && code <= 0xCF && code != 0xC4 && code != 0xC8 && code != 0xCC)
                {
                    byte[] frame = ReadBytes(stream, 5);
                    SetSize(meta, BigEndian(frame, 3, 2), BigEndian(frame, 1, 2));
                    return;
                }
                stream.Position += length - 2;
            }
        }

        // TIFF: IFD0's Orientation (0x0112), Make (0x010F) and Model (0x0110), the Exif IFD (0x8769) with
        // DateTimeOriginal (0x9003), and the GPS IFD (0x8825) with the latitude and longitude references (1, 3: N/S,
        // E/W) and values (2, 4: degrees, minutes, seconds as RATIONALs)
        private static void ReadExif(byte[] tiff, JsonObject meta)
        {
            bool little = tiff[0] == 'I';
            Func<long, int, uint> read = (offset, length) =>
            {
                uint value = 0;
                for (int i = 0; i < length; i++)
                {
                    value |= (uint)tiff[offset + (little ? i : length - 1 - i)] << (8 * i);
                }
                return value;
            };
            Func<long, string> ascii = entry =>
            {
                uint count = read(entry + 4, 4);
                long at = count <= 4 ? entry + 8 : read(entry + 8, 4);
                return Encoding.ASCII.GetString(tiff, (int)at, (int)count).TrimEnd('\0').Trim();
            };
            Func<long, double> degrees = entry =>
            {
                long at = read(entry + 8, 4);
                double value = 0;
                for (int i = 0; i < 3; i++)
                {
                    uint denominator = read(at + 8 * i + 4, 4);
                    value += denominator == 0 ? 0 : (double)read(at + 8 * i, 4) / denominator / Math.Pow(60, i);
                }
                return value;
            };

            uint ifd = read(4, 4);
            long gps = 0, exif = 0;
            for (uint i = 0, count = read(ifd, 2); i < count; i++)
            {
                long entry = ifd + 2 + 12 * i;
                switch (read(entry, 2))
                {
                    case 0x010F: meta["camera_manufacturer"] = ascii(entry); break;
                    case 0x0110: meta["camera_model"] = ascii(entry); break;
                    case 0x0112: meta["orientation"] = read(entry + 8, 2).ToString(CultureInfo.InvariantCulture); break;
                    case 0x8769: exif = read(entry + 8, 4); break;
                    case 0x8825: gps = read(entry + 8, 4); break;
                }
            }
            for (uint i = 0, count = exif == 0 ? 0 : read(exif, 2); i < count; i++)
            {
                if (read(exif + 2 + 12 * i, 2) == 0x9003)
                {
                    meta["date_taken"] = ascii(exif + 2 + 12 * i);
                }
            }
            if (gps == 0)
            {
                return;
            }
            string latitudeRef = "N", longitudeRef = "E";
            double? latitude = null, longitude = null;
            for (uint i = 0, count = read(gps, 2); i < count; i++)
            {
                long entry = gps + 2 + 12 * i;
                switch (read(entry, 2))
                {
                    case 1: latitudeRef = ascii(entry); break;
                    case 2: latitude = degrees(entry); break;
                    case 3: longitudeRef = ascii(entry); break;
                    case 4: longitude = degrees(entry); break;
                }
            }
            if (latitude != null && longitude != null)
            {
                meta["latitude"] = ((latitudeRef == "S" ? -1 : 1) * latitude.Value).ToString(CultureInfo.InvariantCulture);
                meta["longitude"] = ((longitudeRef == "W" ? -1 : 1) * longitude.Value).ToString(CultureInfo.InvariantCulture);
            }
        }

        // ISO base media boxes: moov holds mvhd (time scale and duration) and trak boxes, whose tkhd holds the
        // track's width and height (16.16 fixed point); the first track with a size is the video.
        private static void ReadBoxes(Stream stream, long end, JsonObject meta)
        {
            while (stream.Position + 8 <= end)
            {
                long boxStart = stream.Position;
                byte[] header = ReadBytes(stream, 8);
                long size = BigEndian(header, 0, 4);
                string type = Encoding.ASCII.GetString(header, 4, 4);
                if (size == 1)
                {
                    byte[] large = ReadBytes(stream, 8);
                    size = (long)BigEndian(large, 0, 4) << 32 | BigEndian(large, 4, 4);
                }
                else if (size == 0)
                {
                    size = end - boxStart;
                }
                long boxEnd = boxStart + size;
                if (type == "moov" || type == "trak")
                {
                    ReadBoxes(stream, boxEnd, meta);
                }
                else if (type == "mvhd")
                {
                    byte[] box = ReadBytes(stream, 32);
                    bool v1 = box[0] == 1;
                    uint timeScale = BigEndian(box, v1 ? 20 : 12, 4);
                    ulong duration = v1 ? (ulong)BigEndian(box, 24, 4) << 32 | BigEndian(box, 28, 4) : BigEndian(box, 16, 4);
                    if (timeScale > 0)
                    {
                        meta["duration"] = TimeSpan.FromSeconds(duration / timeScale).ToString(@"h\:mm\:ss");
                    }
                }
                else if (type == "tkhd" && !meta.ContainsKey("width"))
                {
                    byte[] box = ReadBytes(stream, (int)Math.Min(size - 8, 96));
                    int offset = box[0] == 1 ? 88 : 76;
                    uint width = box.Length >= offset + 8 ? BigEndian(box, offset, 4) >> 16 : 0;
                    uint height = box.Length >= offset + 8 ? BigEndian(box, offset + 4, 4) >> 16 : 0;
                    if (width > 0 && height > 0)
                    {
                        SetSize(meta, width, height);
                    }
                }
                stream.Position = boxEnd;
            }
        }
    }
}
