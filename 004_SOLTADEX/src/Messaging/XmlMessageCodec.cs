using System;
using System.Net.Sockets;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.Security;
using ESBasic.Helpers;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using Messaging.Routing;
using SOLTADEX.Communication.Basic;
using Messages;
using Localization;

namespace Messaging
{
    /// <summary>
    /// Codec that writes a message header and an optional body object into one XML string and reads
    /// them back.
    /// </summary>
    internal class XmlMessageCodec : MessageRouter, IMessageCodec, ClientOptions, ConnectionKind
    {
        private byte[] payload;

        #region 接口实现

        public override ConnectionMode GetCodec
        {
            get
            {
                return ConnectionMode.Xml;
            }
        }

        public override Message Route2<T>(string userID, int messageType, T body, string destUserID, int messageID)
        {
            MessageInfo packet = new MessageInfo(userID, messageType, destUserID, messageID);
            // The XML string is built once here; the envelope carries it as its content.
            return new MessageEnvelope(packet, this.ToXmlString(packet, body), null);
        }

        //converter the data to a xml
        private string ToXmlString(MessageHeader generalServerPacket, object obj)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();//XMl的Dom对象
            // The template document is loaded first and its first child is used as the root, so
            // packet and body nodes are appended under it.
            xmlDoc.LoadXml(ResourceCipher.ReadEmbeddedString(25392));
            XmlNode root = xmlDoc.ChildNodes[0];
            XmlNode packetNode = xmlDoc.CreateElement(ResourceCipher.ReadEmbeddedString(25434));

            XmlHelper.SetPropertyValue(packetNode, ResourceCipher.ReadEmbeddedString(25450), generalServerPacket.UserID, XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(packetNode, ResourceCipher.ReadEmbeddedString(25466), generalServerPacket.MessageType.ToString(), XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(packetNode, ResourceCipher.ReadEmbeddedString(25492), generalServerPacket.MessageID.ToString(), XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(packetNode, ResourceCipher.ReadEmbeddedString(25514), generalServerPacket.DestUserID, XmlPropertyPosition.Attribute);

            root.AppendChild(packetNode);
            // A null body writes only the header node, and CreateInstance then returns default(T)
            // for that message.
            if (obj != null)//包含里层对象
            {
                XmlNode objNode = xmlDoc.CreateElement(ResourceCipher.ReadEmbeddedString(25538));
                XmlHelper.FillObjectNode(objNode, obj);
                root.AppendChild(objNode);
            }

            // Only the root's XML is returned, not the whole document.
            string str = root.OuterXml;
            return str;
        }

        public override T CreateInstance<T>(Message message)
        {
            string xmlStr = ((MessageEnvelope)message).Content;
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // A null resolver stops LoadXml from fetching external entities or DTDs named in
            // incoming text.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlStr);
            XmlNode root = xmlDoc.ChildNodes[0];
            XmlNode packetNode = XmlHelper.GetChildNode(root, ResourceCipher.ReadEmbeddedString(25538));
            if (packetNode == null)
            {
                return default(T);
            }

            // T needs a public parameterless constructor, or Activator.CreateInstance throws.
            T msg = (T)Activator.CreateInstance(typeof(T));
            XmlHelper.ConfigObject(packetNode, msg);

            return msg;
        }

        public byte[] Payload
        {
            get
            {
                return this.payload;
            }
        }

        /// <summary>
        /// Any failure, such as malformed XML, a missing packet node or a non-numeric type or ID,
        /// is caught and returns null instead of throwing.
        /// </summary>
        public virtual IParseResult ParseMessage(string xmlPacketStr)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xmlPacketStr);
                XmlNode root = doc.ChildNodes[0];
                XmlNode packetNode = XmlHelper.GetChildNode(root, ResourceCipher.ReadEmbeddedString(25434));

                MessageInfo generalClientPacket = new MessageInfo();
                generalClientPacket.UserID = XmlHelper.GetPropertyValue(packetNode, ResourceCipher.ReadEmbeddedString(25450));
                // MessageType and MessageID must parse as int; int.Parse throws on empty or
                // overflowing text, which ends in the null return.
                generalClientPacket.MessageType = int.Parse(XmlHelper.GetPropertyValue(packetNode, ResourceCipher.ReadEmbeddedString(25466)));
                generalClientPacket.MessageID = int.Parse(XmlHelper.GetPropertyValue(packetNode, ResourceCipher.ReadEmbeddedString(25492)));
                generalClientPacket.DestUserID = XmlHelper.GetPropertyValue(packetNode, ResourceCipher.ReadEmbeddedString(25514));
                return generalClientPacket;
            }
            catch
            {

                return null;
            }

        }

        public bool IsValid(string userID)
        {
            // Every user ID is accepted.
            return true;
        }

        public string DecodeText(byte[] buffer, int offset, int count)
        {
            return TextEncoding.GetInstance().DecodeText(buffer, offset, count);
        }

        public byte[] EncodeText(string str)
        {
            return TextEncoding.GetInstance().EncodeText(str);
        }

        #endregion
    }
}
