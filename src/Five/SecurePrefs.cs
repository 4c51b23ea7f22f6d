/*
 * Typed key/value save store, kept in memory. Every value is XOR-ed with a stream derived from the
 * init key and its own name, so it never sits in memory as plain bytes. Serialize() turns the whole
 * store into one blob (scrambled with the serialize key and closed by a checksum); Deserialize()
 * replaces the store with such a blob and throws, leaving the store as it was, when the blob is bad.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Five
{
    public static class SecurePrefs
    {
        private const byte TypeBool = 1;
        private const byte TypeInt = 2;
        private const byte TypeLong = 3;
        private const byte TypeFloat = 4;
        private const byte TypeString = 5;

        private static readonly byte[] Magic = { (byte)'S', (byte)'P', (byte)'1' };

        private struct Entry
        {
            public byte type;
            public byte[] data;
        }

        private static Dictionary<string, Entry> store = new Dictionary<string, Entry>();
        private static string memoryKey = "";
        private static string blobKey = "";
        private static bool initialized;

        public static bool IsInitialized
        {
            get { return initialized; }
        }

        // Starts an empty store protected by the given keys (null counts as "").
        public static void Init(string key, string serializeKey)
        {
            memoryKey = key ?? "";
            blobKey = serializeKey ?? "";
            store = new Dictionary<string, Entry>();
            initialized = true;
        }

        public static bool HasKey(string key)
        {
            return store.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            store.Remove(key);
        }

        public static bool GetBool(string key)
        {
            object value = Read(key);
            if (value is bool)
            {
                return (bool)value;
            }
            return value != null && !(value is string) && Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
        }

        public static void SetBool(string key, bool value)
        {
            Write(key, TypeBool, new[] { value ? (byte)1 : (byte)0 });
        }

        public static int GetInt(string key)
        {
            return (int)GetLong(key);
        }

        public static void SetInt(string key, int value)
        {
            Write(key, TypeInt, BitConverter.GetBytes(value));
        }

        public static long GetLong(string key)
        {
            object value = Read(key);
            if (value == null)
            {
                return 0;
            }
            if (value is string)
            {
                long parsed;
                return long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : 0;
            }
            if (value is float)
            {
                return (long)(float)value;
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static void SetLong(string key, long value)
        {
            Write(key, TypeLong, BitConverter.GetBytes(value));
        }

        public static long AddLong(string key, long amount = 1)
        {
            long value = GetLong(key) + amount;
            SetLong(key, value);
            return value;
        }

        public static string GetString(string key)
        {
            object value = Read(key);
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static void SetString(string key, string value)
        {
            Write(key, TypeString, Encoding.UTF8.GetBytes(value ?? ""));
        }

        public static void SetFloat(string key, float value)
        {
            Write(key, TypeFloat, BitConverter.GetBytes(value));
        }

        public static float AddFloat(string key, float amount)
        {
            object old = Read(key);
            float value = (old == null || old is string ? 0f : Convert.ToSingle(old, CultureInfo.InvariantCulture)) + amount;
            SetFloat(key, value);
            return value;
        }

        public static byte[] Serialize()
        {
            MemoryStream plain = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(plain, Encoding.UTF8, true))
            {
                writer.Write(store.Count);
                foreach (KeyValuePair<string, Entry> pair in store)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.type);
                    byte[] data = Unmask(pair.Key, pair.Value.data);
                    writer.Write(data.Length);
                    writer.Write(data);
                }
            }
            byte[] payload = plain.ToArray();
            ulong checksum = Hash(blobKey, payload);
            Xor(payload, Seed(blobKey, "blob"));

            byte[] blob = new byte[Magic.Length + payload.Length + 8];
            Buffer.BlockCopy(Magic, 0, blob, 0, Magic.Length);
            Buffer.BlockCopy(payload, 0, blob, Magic.Length, payload.Length);
            Buffer.BlockCopy(BitConverter.GetBytes(checksum), 0, blob, Magic.Length + payload.Length, 8);
            return blob;
        }

        public static void Deserialize(byte[] data)
        {
            if (data == null || data.Length < Magic.Length + 8)
            {
                throw new InvalidDataException("Save data is too short.");
            }
            for (int i = 0; i < Magic.Length; i++)
            {
                if (data[i] != Magic[i])
                {
                    throw new InvalidDataException("Save data has an unknown format.");
                }
            }
            byte[] payload = new byte[data.Length - Magic.Length - 8];
            Buffer.BlockCopy(data, Magic.Length, payload, 0, payload.Length);
            Xor(payload, Seed(blobKey, "blob"));
            if (Hash(blobKey, payload) != BitConverter.ToUInt64(data, data.Length - 8))
            {
                throw new InvalidDataException("Save data is corrupt.");
            }

            Dictionary<string, Entry> loaded = new Dictionary<string, Entry>();
            try
            {
                using (BinaryReader reader = new BinaryReader(new MemoryStream(payload), Encoding.UTF8))
                {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string key = reader.ReadString();
                        byte type = reader.ReadByte();
                        int length = reader.ReadInt32();
                        byte[] value = reader.ReadBytes(length);
                        if (type < TypeBool || type > TypeString || value.Length != length || length != Size(type, length))
                        {
                            throw new InvalidDataException("Save data holds a bad value for " + key + ".");
                        }
                        loaded[key] = new Entry { type = type, data = Mask(key, value) };
                    }
                    if (reader.BaseStream.Position != payload.Length)
                    {
                        throw new InvalidDataException("Save data has trailing bytes.");
                    }
                }
            }
            catch (EndOfStreamException)
            {
                throw new InvalidDataException("Save data is truncated.");
            }
            store = loaded;
        }

        private static int Size(byte type, int length)
        {
            switch (type)
            {
                case TypeBool: return 1;
                case TypeInt: return 4;
                case TypeLong: return 8;
                case TypeFloat: return 4;
                default: return length;
            }
        }

        private static void Write(string key, byte type, byte[] plain)
        {
            store[key] = new Entry { type = type, data = Mask(key, plain) };
        }

        private static object Read(string key)
        {
            Entry entry;
            if (key == null || !store.TryGetValue(key, out entry))
            {
                return null;
            }
            byte[] data = Unmask(key, entry.data);
            switch (entry.type)
            {
                case TypeBool: return data[0] != 0;
                case TypeInt: return BitConverter.ToInt32(data, 0);
                case TypeLong: return BitConverter.ToInt64(data, 0);
                case TypeFloat: return BitConverter.ToSingle(data, 0);
                default: return Encoding.UTF8.GetString(data);
            }
        }

        private static byte[] Mask(string key, byte[] plain)
        {
            byte[] data = (byte[])plain.Clone();
            Xor(data, Seed(memoryKey, key));
            return data;
        }

        private static byte[] Unmask(string key, byte[] masked)
        {
            return Mask(key, masked);
        }

        private static ulong Seed(string secret, string salt)
        {
            return Hash(secret, Encoding.UTF8.GetBytes(salt)) | 1UL;
        }

        // XOR with a xorshift64 stream: applying it twice gives the input back.
        private static void Xor(byte[] data, ulong state)
        {
            for (int i = 0; i < data.Length; i++)
            {
                state ^= state << 13;
                state ^= state >> 7;
                state ^= state << 17;
                data[i] ^= (byte)(state >> 24);
            }
        }

        // FNV-1a over the secret, a separator and the data.
        private static ulong Hash(string secret, byte[] data)
        {
            ulong hash = 14695981039346656037UL;
            byte[] secretBytes = Encoding.UTF8.GetBytes(secret);
            for (int i = 0; i < secretBytes.Length; i++)
            {
                hash = (hash ^ secretBytes[i]) * 1099511628211UL;
            }
            hash = (hash ^ 0xFF) * 1099511628211UL;
            for (int i = 0; i < data.Length; i++)
            {
                hash = (hash ^ data[i]) * 1099511628211UL;
            }
            return hash;
        }
    }
}
