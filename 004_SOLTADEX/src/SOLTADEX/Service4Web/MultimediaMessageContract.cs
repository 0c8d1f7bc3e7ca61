/*
 * Result, message and event contracts for the multimedia service. BaseResult carries a result
 * code, a failure cause and an owner ID. CustomMessageContract carries a payload as base 64 text
 * and turns it back into bytes with GetMsgBytes. The remaining contracts report connection state,
 * connector disconnection, and the start, failure and success of automatic reconnection, each
 * tagged with a MultimediaDeviceType. Their constructors only copy arguments into properties.
 */
using System;

namespace SOLTADEX.Service4Web
{
    public class BaseResult : IBaseContract
    {     
        /// <summary>
        /// Unlike the other contracts, these members are public fields rather than properties.
        /// </summary>
        public int ResultCode;
        public string FailCause;

        public string OwnerID;
    }

    public class CustomMessageContract : IBaseContract
    {
        /// <summary>
        /// Leaves every property null or zero so that they can be set one by one afterwards.
        /// </summary>
        public CustomMessageContract()
        {
        }

        /// <summary>
        /// The msg argument is stored unchecked, so text that is not valid base 64 only fails later
        /// in GetMsgBytes.
        /// </summary>
        public CustomMessageContract(string targetUserID, int msgType, string msg, string tag)
        {
            this.TargetUserID = targetUserID;
            this.MsgType = msgType;
            this.Msg = msg;
            this.Tag = tag;
        }

        public string TargetUserID { get; set; }

        public int MsgType { get; set; }

        /// <summary>
        /// base 64 string.
        /// </summary>
        public string Msg { get; set; }

        public string Tag { get; set; }

        /// <summary>
        /// Returns null when Msg is null or empty, otherwise the decoded bytes, for example "AQID"
        /// gives {1, 2, 3}. Convert.FromBase64String throws FormatException on text that is not
        /// valid base 64.
        /// </summary>
        public byte[] GetMsgBytes()
        {
            byte[] buffer = null;
            // The loop body returns on its first pass, so this runs at most once and acts as an
            // if.
            while (string.IsNullOrEmpty(this.Msg) == false)
            {
                buffer = Convert.FromBase64String(this.Msg);
                return buffer;
            }

            return buffer;
        }
    }

    public class MultimediaConnectStateEventContract:IBaseContract
    {
        public MultimediaConnectStateEventContract(string guestID, MultimediaDeviceType multimediaDeviceType, bool isConnected)
        {
            this.GuestID = guestID;
            this.MultimediaDeviceType = multimediaDeviceType;
            this.IsConnected = isConnected;
        }

        public string GuestID { get; set; }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

        public bool IsConnected { get; set; }
    }

    public class ConnectorDisconnectEventContract : IBaseContract
    {
        public ConnectorDisconnectEventContract(string ownerID, MultimediaDeviceType multimediaDeviceType, Passive.ConnectorDisconnectedType connectorDisconnectedType)
        {
            this.OwnerID = ownerID;
            this.MultimediaDeviceType = multimediaDeviceType;
            // Stores the enum member's name rather than its number, and a value with no named
            // member becomes its number as text.
            this.ConnectorDisconnectedType = connectorDisconnectedType.ToString();
        }

        public string OwnerID { get; set; }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

        public string ConnectorDisconnectedType { get; set; }
    }

    public class ConnectorAutoReconnectStartContract : IBaseContract
    {
        public ConnectorAutoReconnectStartContract(string ownerID, MultimediaDeviceType multimediaDeviceType)
        {
            this.OwnerID = ownerID;
            this.MultimediaDeviceType = multimediaDeviceType;
        }

        public string OwnerID { get; set; }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }
    }

    public class ConnectorAutoReconnectFailedContract : IBaseContract
    {
        public ConnectorAutoReconnectFailedContract(string ownerID, MultimediaDeviceType multimediaDeviceType, Passive.ConnectResult connectResult)
        {
            this.OwnerID = ownerID;
            this.MultimediaDeviceType = multimediaDeviceType;
            this.ConnectResult = connectResult;
        }

        public string OwnerID { get; set; }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }

        /// <summary>
        /// Unlike the disconnect type above, this result is kept as the enum value itself.
        /// </summary>
        public Passive.ConnectResult ConnectResult { get; set; }
    }


    public class ConnectorAutoReconnectSucceedContract : IBaseContract
    {
        public ConnectorAutoReconnectSucceedContract(string ownerID, MultimediaDeviceType multimediaDeviceType)
        {
            this.OwnerID = ownerID;
            this.MultimediaDeviceType = multimediaDeviceType;
        }

        public string OwnerID { get; set; }

        public MultimediaDeviceType MultimediaDeviceType { get; set; }
    }
}
