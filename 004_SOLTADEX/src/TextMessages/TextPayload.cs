/*
 * Carries a string as bare UTF-8 bytes with no length prefix, so the written size comes from
 * GetSize and the reader must supply the length when decoding.
 */
namespace TextMessages
{
    using System;
    using System.Text;

    using ESBasic;

    internal partial class TextPayload : Messages.IPayload
    {
        public TextPayload(string text)
        {
            this.text = text;
        }

        private string text;

        public string GetText() => text;
        public void SetText(string value) => text = value;

        public int GetSize()
        {
            int i;
            // Null and empty text both count as zero bytes and WriteTo then writes nothing, so
            // either one reads back as an empty string, not null.
            if (string.IsNullOrEmpty(text))
            {
                i = 0;
                return i;
            }
            i = Encoding.UTF8.GetBytes(text).Length;
            return i;
        }

        public void WriteTo(byte[] buffer, int offset)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            byte[] s = Encoding.UTF8.GetBytes(text);
            System.Buffer.BlockCopy(s, 0, buffer, offset, s.Length);
        }

        public static TextPayload Deserialize(byte[] buffer, int offset, int length)
        {
            TextPayload payload = new TextPayload("");
            // When offset is at or past the buffer's end, the payload keeps its empty text;
            // otherwise length bytes from offset are decoded.
            if ((buffer.Length - offset) <= 0)
            {
            }
            else
            {
                string s = Encoding.UTF8.GetString(buffer, offset, length);
                payload = new TextPayload(s);
            }
            return payload;
        }


    }
}
