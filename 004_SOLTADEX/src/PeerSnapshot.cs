using System;

[Serializable]
internal class PeerSnapshot
{
    private byte state;

    private System.Net.IPEndPoint endPoint;

    private string peerID;

    private DateTime lastActiveTime;

    private ulong totalSent;

    private ulong totalReceived;

    private int index;

    private uint token;

    public byte State
    {
        get { return state; }
        set { state = value; }
    }

    public System.Net.IPEndPoint EndPoint
    {
        get { return endPoint; }
        set { endPoint = value; }
    }

    public string PeerID
    {
        get { return peerID; }
        set { peerID = value; }
    }

    public System.DateTime LastActiveTime
    {
        get { return lastActiveTime; }
        set { lastActiveTime = value; }
    }

    public ulong TotalSent
    {
        get { return totalSent; }
        set { totalSent = value; }
    }

    public ulong TotalReceived
    {
        get { return totalReceived; }
        set { totalReceived = value; }
    }

    public int Index
    {
        get { return index; }
        set { index = value; }
    }

    public uint Token
    {
        get { return token; }
        set { token = value; }
    }
}
