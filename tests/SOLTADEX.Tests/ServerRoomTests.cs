using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SOLTADEX.Contracts;
using SOLTADEX.CoursewareTransfer;
using SOLTADEX.Paint;
using Xunit;

namespace SOLTADEX.Tests
{
	// The application layer of the 009 server over the engine: information-type sets, rooms, relays.
	public class ServerRoomTests
	{
		private static List<int> Codes(object types)
		{
			return types.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(p => p.PropertyType == typeof(int)).Select(p => (int)p.GetValue(types)).ToList();
		}

		[Fact]
		public void CoursewareAndChatTypesShareTheCustomiseChannelWithoutClaimingEachOthersCodes()
		{
			SOLTADEXInfoTypes chat = new SOLTADEXInfoTypes();
			CoursewareTransferTypes courseware = new CoursewareTransferTypes();

			Assert.True(chat.Contains(chat.CumtomMessage));
			Assert.False(chat.Contains(999));
			Assert.Equal(new List<int> { -299, -298, -297 }, Codes(courseware));
			Assert.All(Codes(courseware), code => Assert.False(chat.Contains(code)));
		}

		[Fact]
		public void WhiteboardBroadcastTypesAreNumberedDistinctlyTheSameOnEverySide()
		{
			List<int> codes = Codes(new WBBroadcastTypes());

			Assert.Equal(codes.Count, codes.Distinct().Count());
			Assert.Equal(codes, Codes(new WBBroadcastTypes()));
			Assert.DoesNotContain(0, codes);
		}
	}
}
