/*
 * Serializes a versioned string pair: a 4-byte version, then the value's UTF-8 bytes after a
 * 4-byte length, then the key's UTF-8 bytes after their own 4-byte length. The value comes before
 * the key on the wire even though the constructor takes the key first. Deserialize walks the same
 * order and finds the key's position from the value length it has just read.
 */
namespace KeyValueMessages
{
    using System;
    using System.Text;

    using ESBasic;

    internal partial class KeyValueRecord : Messages.IPayload
    {       
        public KeyValueRecord(string key, string value, int version)
        {
            this.key = key;
            this.value = value;
            this.version = version;
        }

        private string key;
        
        private string value;

        private int version;

        public string GetKey() => key;
        public void SetKey(string value) => key = value;

        public string GetValue() => value;
        public void SetValue(string value) => this.value = value;

        public int GetVersion() => version;
        public void SetVersion(int value) => version = value;


        public int GetSize()
        {
            byte[] v = Encoding.UTF8.GetBytes(value);
            byte[] k = Encoding.UTF8.GetBytes(key);        
            // The size is three 4-byte integers plus both encoded strings, so key "ab" and value
            // "xyz" take 12 + 3 + 2 = 17 bytes. Both strings are encoded again here and in
            // WriteTo, so a null key or value makes either method throw.
            return 4 + 4 + 4 + v.Length + k.Length;
        }

        public void WriteTo(byte[] buffer, int offset)
        {
            byte[] d = BitConverter.GetBytes(version);
            System.Buffer.BlockCopy(d, 0, buffer, offset, 4);

            byte[] v = Encoding.UTF8.GetBytes(value);
            byte[] e = BitConverter.GetBytes(v.Length);
            System.Buffer.BlockCopy(e, 0, buffer, offset+4, 4);
            System.Buffer.BlockCopy(v, 0, buffer, offset+8, v.Length);

            byte[] k = Encoding.UTF8.GetBytes(key);
            byte[] keyLengthBytes = BitConverter.GetBytes(k.Length);
            System.Buffer.BlockCopy(keyLengthBytes, 0, buffer, offset + 8 + v.Length, 4);
            System.Buffer.BlockCopy(k, 0, buffer, offset + 12 + v.Length, k.Length);
        }


        public static KeyValueRecord Deserialize(byte[] buffer, int offset, int length)
        {
            int version = BitConverter.ToInt32(buffer, offset);
            int i = BitConverter.ToInt32(buffer, offset+4);
            string v = Encoding.UTF8.GetString(buffer, offset+8 ,i);

            // The key length sits right after the value bytes, at offset 8 plus the value length
            // i.
            int k = BitConverter.ToInt32(buffer, offset+8+i);
            string ks = Encoding.UTF8.GetString(buffer, offset+8+i+4, k);


            KeyValueRecord record = new KeyValueRecord(ks, v, version);
            return record;
        }
    }
}
