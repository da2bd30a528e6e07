// Stand-in for Windows.Security.Cryptography (CryptographicBuffer) and Windows.Security.Cryptography.Core (the HMAC
// algorithm provider, keys, CryptographicEngine.Sign), and for Windows.Storage.Streams.IBuffer, over
// System.Security.Cryptography: a buffer is a byte array.
using global::System.Security.Cryptography;
using global::System.Text;
using Windows.Storage.Streams;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Length { get; }
    }

    internal sealed class ByteBuffer : IBuffer
    {
        internal ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; }

        public uint Length => (uint)Bytes.Length;
    }
}

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding
    {
        Utf8,
    }

    public static class CryptographicBuffer
    {
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            return new ByteBuffer(Encoding.UTF8.GetBytes(value));
        }

        public static string EncodeToBase64String(IBuffer buffer)
        {
            // Only buffers made by this stub work here; any other IBuffer throws
            // InvalidCastException, unlike Windows.
            return global::System.Convert.ToBase64String(((ByteBuffer)buffer).Bytes);
        }

        public static uint GenerateRandomNumber()
        {
            // The value only ranges from 0 to 2^31 − 2, where the Windows call can return any
            // 32-bit value.
            return (uint)RandomNumberGenerator.GetInt32(int.MaxValue);
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public sealed class CryptographicKey
    {
        internal CryptographicKey(byte[] key)
        {
            Key = key;
        }

        internal byte[] Key { get; }
    }

    public sealed class MacAlgorithmProvider
    {
        private MacAlgorithmProvider()
        {
        }

        /// <summary>Only HMAC_SHA1 is provided.</summary>
        public static MacAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            if (algorithm != "HMAC_SHA1")
            {
                throw new global::System.ArgumentException("Unsupported algorithm: " + algorithm);
            }
            return new MacAlgorithmProvider();
        }

        public CryptographicKey CreateKey(IBuffer keyMaterial)
        {
            return new CryptographicKey(((ByteBuffer)keyMaterial).Bytes);
        }
    }

    public static class CryptographicEngine
    {
        public static IBuffer Sign(CryptographicKey key, IBuffer data)
        {
            return new ByteBuffer(HMACSHA1.HashData(key.Key, ((ByteBuffer)data).Bytes));
        }
    }
}
