/*
 * Builds and reads the XML text of relay messages. CreateMessage puts the route fields (sender,
 * message type, message ID, destination) as attributes on one element, adds an optional element
 * for the data object, and places both under a root loaded from a resource template. The text is
 * then wrapped in a ReceiveContext. ReadData parses that text back and fills a new TData from the
 * data element, while ParseMessageRoute recovers only the route fields. Writer and readers find
 * elements and attributes through the same ResourceStringDecoder codes, so changing a code on one
 * side alone breaks round trips.
 */
using System;
using System.Xml;
using ESBasic.Helpers;
using cqoFmIVIL059yE5s0Ac;
using RelayProtocol;
using Resources;
using n3owHi5xwe7G90XLq0e;

namespace MessageSerialization
{
    class XmlMessageCodec : I9dEbXNGS4JuGqLPxVI.IMessageCodec, SOLTADEX.Communication.Basic.MessageCodec, JaJUjsZC8p47OPFkhvN.Payload, tfvxOy5aMpcWiVcgpFP.TextDecoder
    {
        private byte[] payloadBytes = null;
                public override ConnectionMode GetKind()
        {
            return ConnectionMode.Xml;
        }
                public override SOLTADEX.Communication.Basic.Message CreateMessage<TData>(string userID, int messageType, TData data, string destUserID, int messageID)
        {
            MessageRoute route = new MessageRoute(userID, messageType, destUserID, messageID);
            // The text goes in as the ReceiveContext payload; ReadData later casts the message
            // back to ReceiveContext, so it only accepts messages built this way.
            return new ReceiveContext(route, BuildXml(route, data), null);
        }
        private string BuildXml(SOLTADEX.Communication.Basic.MessageHeader header, object data)
        {
            XmlDocument doc = new XmlDocument();
            // The template's root must be the document's first child node, because ChildNodes[0]
            // is taken as the parent for both appended elements.
            doc.LoadXml (ResourceStringDecoder.DecodeResourceString (25392));

            XmlNode root = doc.ChildNodes[0];
            XmlNode messageNode = doc.CreateElement(ResourceStringDecoder.DecodeResourceString (25434));
            XmlHelper.SetPropertyValue(messageNode, ResourceStringDecoder.DecodeResourceString (25450), header.UserID, XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(messageNode, ResourceStringDecoder.DecodeResourceString (25466), header.MessageType.ToString(), XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(messageNode, ResourceStringDecoder.DecodeResourceString (25492), header.MessageID.ToString(), XmlPropertyPosition.Attribute);
            XmlHelper.SetPropertyValue(messageNode, ResourceStringDecoder.DecodeResourceString (25514), header.DestUserID, XmlPropertyPosition.Attribute);
            root.AppendChild(messageNode);

            // With null data no data element is written, and ReadData then finds none and returns
            // default(TData).
            if (data != null)
            {
                XmlNode dataNode = doc.CreateElement(ResourceStringDecoder.DecodeResourceString (25538));
                XmlHelper.FillObjectNode(dataNode, data);
                root.AppendChild(dataNode);
            }

            // Only the root element is serialized, so anything in the template before or outside
            // it is not part of the message text.
            string xml = root.OuterXml;
            return xml;
        }
                public override TData ReadData<TData>(SOLTADEX.Communication.Basic.Message message)
        {
            // A message that is not a ReceiveContext makes this cast throw InvalidCastException.
            string queryMessageContent = ((ReceiveContext)message).Payload;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(queryMessageContent);
            XmlNode root = doc.ChildNodes[0];
            XmlNode dataNode = ESBasic.Helpers.XmlHelper.GetChildNode(root, ResourceStringDecoder.DecodeResourceString (25538));
            if (dataNode == null)
            {
                return default(TData);
            }
            // TData needs a public parameterless constructor, or Activator.CreateInstance throws
            // before any field is filled.
            TData dataObject = (TData)System.Activator.CreateInstance(typeof(TData));
            ESBasic.Helpers.XmlHelper.ConfigObject(dataNode, dataObject);
            return dataObject;
        }
                public byte[] GetPayload()
        {
            return this.payloadBytes;
        }
                public virtual VOm0KmZM0S6yWKAyVmZ.DecodedMessage ParseMessageRoute(string xml)
        {
            // Any failure while parsing returns null instead of throwing. Examples are malformed
            // XML, or a message type or ID that int.Parse rejects.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode root = doc.ChildNodes[0];
                XmlNode msgNode = XmlHelper.GetChildNode(root, ResourceStringDecoder.DecodeResourceString (25434));
                MessageRoute dataObject = new MessageRoute();
                dataObject.UserID = XmlHelper.GetPropertyValue(msgNode, ResourceStringDecoder.DecodeResourceString (25450));
                dataObject.DestUserID = XmlHelper.GetPropertyValue(msgNode, ResourceStringDecoder.DecodeResourceString (25514));
                dataObject.MessageType = int.Parse(XmlHelper.GetPropertyValue(msgNode, ResourceStringDecoder.DecodeResourceString (25466)));
                dataObject.MessageID = int.Parse(XmlHelper.GetPropertyValue(msgNode, ResourceStringDecoder.DecodeResourceString (25492)));

                return dataObject;
            }
            catch
            {
                return null;
            }
        }
        
                /// <summary>
                /// Accepts every string, so no text is ever rejected here.
                /// </summary>
                public bool IsValid(string text)
        {
            return true;
        }

        
                /// <summary>
                /// Conversion between bytes and text is handed to the shared EncodingRegistry
                /// instance, so both directions use the same encoding.
                /// </summary>
                public string DecodeText(byte[] buffer, int offset, int count)
        {
            return EncodingRegistry.GetInstance().DecodeText (buffer, offset, count);
        }

        
                public byte[] EncodeText(string text)
        {
            return EncodingRegistry.GetInstance().EncodeText (text);
        }
    }
}
