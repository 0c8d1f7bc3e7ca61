using System.Collections.Generic;
using App.Relations;
using Chat.Delivery;
using DynamicGroupServer;
using Xunit;

namespace SOLTADEX.Tests
{
	// The 009 server's contacts manager (MultimediaServer2 hands it to the engine): a user's contacts are the
	// users he built sessions with, a group's members are the engine's group members.
	public class ServerContactsTests
	{
		[Fact]
		public void ContactsAreTheSessionPeersAndGroupMembersComeFromTheEngine()
		{
			RelationIndex relations = new RelationIndex();
			DynamicGroupService groups = new DynamicGroupService();
			ChatAdapter contacts = new ChatAdapter(groups, relations);
			relations.AddRelation("a", "b");
			relations.AddRelation("b", "a");
			relations.AddRelation("a", "c");
			groups.SetGroupMembers("room1", new List<string> { "a", "b" });

			Assert.Equal(new List<string> { "b", "c" }, contacts.FindUsers("a"));
			Assert.Equal(new List<string> { "a", "b" }, contacts.GetOnlineUsers("room1"));

			contacts.RegisterUser("a");

			Assert.Empty(contacts.FindUsers("a"));
			Assert.Empty(contacts.FindUsers("b"));
		}
	}
}
