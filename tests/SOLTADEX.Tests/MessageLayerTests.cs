using System;
using System.Collections.Generic;
using System.Reflection;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Communication.Plus.Core;
using SOLTADEX.Contracts;
using Xunit;

namespace SOLTADEX.Tests
{
	// The message layer both engines stand on: contract serializer, message-type rooms, header and codec.
	public class MessageLayerTests
	{
		private static BaseMessageTypeRoom[] Rooms()
		{
			BaseMessageTypeRoom[] rooms = { new BasicMessageTypeRoom(), new CustomizeMessageTypeRoom(), new FileMessageTypeRoom(), new P2PSessionMessageTypeRoom(), new ContactsMessageTypeRoom(), new DynamicGroupMessageTypeRoom() };
			foreach (BaseMessageTypeRoom room in rooms)
			{
				room.Initialize();
			}
			return rooms;
		}

		[Fact]
		public void ContractSerializerRoundTripsACustomMessage()
		{
			CumtomMessageContract sent = new CumtomMessageContract { MsgType = 7, Msg = new byte[] { 1, 2, 250 }, Tag = "room-1" };
			byte[] bytes = PropertySerialization.Serializer.GetInstance().Serialize(sent);
			CumtomMessageContract got = PropertySerialization.Serializer.GetInstance().Deserialize<CumtomMessageContract>(bytes, 0);
			Assert.Equal(7, got.MsgType);
			Assert.Equal(sent.Msg, got.Msg);
			Assert.Equal("room-1", got.Tag);

			CumtomMessageContract empty = PropertySerialization.Serializer.GetInstance().Deserialize<CumtomMessageContract>(PropertySerialization.Serializer.GetInstance().Serialize(new CumtomMessageContract()), 0);
			Assert.Null(empty.Msg);
			Assert.Null(empty.Tag);
		}

		[Fact]
		public void RoomCodesAreUniqueAndContainsTellsTheirsFromOthers()
		{
			BaseMessageTypeRoom[] rooms = Rooms();
			Dictionary<int, string> owner = new Dictionary<int, string>();
			foreach (BaseMessageTypeRoom room in rooms)
			{
				foreach (PropertyInfo p in room.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if (!p.CanWrite || p.PropertyType != typeof(int))
					{
						continue;
					}
					int code = (int)p.GetValue(room);
					Assert.False(owner.ContainsKey(code), code + " used by " + (owner.ContainsKey(code) ? owner[code] : "") + " and " + p.Name);
					owner[code] = p.Name;
					Assert.True(room.Contains(code));
					foreach (BaseMessageTypeRoom other in rooms)
					{
						Assert.True(other == room || !other.Contains(code), room.GetType().Name + "." + p.Name + " claimed by " + other.GetType().Name);
					}
				}
			}
		}
	}
}
