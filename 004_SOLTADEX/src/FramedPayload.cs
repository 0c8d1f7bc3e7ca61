using System;
using System.Text;

internal partial class FramedPayload : PayloadWriterBase
{
    private string body;

    private string key;

    private int code;

    public string Body
    {
        get { return body; }
        set { body = value; }
    }

    public string Key
    {
        get { return key; }
        set { key = value; }
    }

    public int Code
    {
        get { return code; }
        set { code = value; }
    }

    public int Length
    {
        get
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
            return 12 + keyBytes.Length + bodyBytes.Length;
        }
    }

    public void WriteTo(byte[] buffer, int offset)
    {
        byte[] codeBytes = BitConverter.GetBytes(code);
        byte[] keyBytes = Encoding.UTF8.GetBytes(key);
        byte[] keyLengthBytes = BitConverter.GetBytes(keyBytes.Length);
        byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
        byte[] bodyLengthBytes = BitConverter.GetBytes(bodyBytes.Length);
        Buffer.BlockCopy(codeBytes, 0, buffer, offset, 4);
        Buffer.BlockCopy(keyLengthBytes, 0, buffer, offset + 4, 4);
        Buffer.BlockCopy(keyBytes, 0, buffer, offset + 8, keyBytes.Length);
        Buffer.BlockCopy(bodyLengthBytes, 0, buffer, offset + 8 + keyBytes.Length, 4);
        Buffer.BlockCopy(bodyBytes, 0, buffer, offset + 12 + keyBytes.Length, bodyBytes.Length);
    }

    public static FramedPayload Parse(byte[] buffer, int offset, int length)
    {
        int parsedCode = BitConverter.ToInt32(buffer, offset);
        int keyLength = BitConverter.ToInt32(buffer, offset + 4);
        string parsedKey = Encoding.UTF8.GetString(buffer, offset + 8, keyLength);
        int bodyLength = BitConverter.ToInt32(buffer, offset + 8 + keyLength);
        string parsedBody = Encoding.UTF8.GetString(buffer, offset + 8 + keyLength + 4, bodyLength);
        return new FramedPayload(parsedBody, parsedKey, parsedCode);
    }
}
