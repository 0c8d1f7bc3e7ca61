using System;
using System.Text;

internal partial class ControlMessage : PayloadWriterBase
{
    private string text;

    public string Text
    {
        get { return text; }
        set { text = value; }
    }

    public int Length
    {
        get
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            return Encoding.UTF8.GetBytes(text).Length;
        }
    }

    public void WriteTo(byte[] buffer, int offset)
    {
        if (!string.IsNullOrEmpty(text))
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            Buffer.BlockCopy(bytes, 0, buffer, offset, bytes.Length);
        }
    }

    public static ControlMessage Parse(byte[] buffer, int offset, int length)
    {
        if (buffer.Length - offset <= 0)
        {
            return new ControlMessage("");
        }
        string s = Encoding.UTF8.GetString(buffer, offset, length);
        return new ControlMessage(s);
    }
}
