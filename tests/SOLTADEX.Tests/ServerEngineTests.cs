using System;
using System.Collections.Generic;
using Abstractions;
using App.Authentication;
using InformationHandling;
using Resources;
using SOLTADEX.Server;
using Xunit;

namespace SOLTADEX.Tests
{
	// The server engine under 009: logon verification, customised-information routing, users, transport.
	public class ServerEngineTests
	{
		private class Verifier : IUserVerifier
		{
			public bool VerifyUser(string userID, string password) { return password == "pw"; }
		}

		private class Handler : IConnectionHost, IRequestHandler
		{
			public int Type;
			public List<string> Seen = new List<string>();
			public bool CanHandle(int informationType) { return informationType == this.Type; }
			public void HandleInformation(string sourceID, int informationType, byte[] info) { this.Seen.Add(sourceID + ":" + informationType + ":" + info.Length); }
			public byte[] HandleQuery(string sourceID, int informationType, byte[] info) { return new byte[] { (byte)this.Type }; }
		}

		internal static string ClientType { get { return ResourceStringDecoder.DecodeResourceString(6310); } }

		[Fact]
		public void TheVerifierChainAcceptsTheRightPasswordAndRefusesOthers()
		{
			UserVerifierAdapter adapter = new UserVerifierAdapter();
			adapter.Initialize(new Verifier(), null, null);
			string cause;
			Assert.True(adapter.VerifyUser(ClientType, "u1", "pw", out cause));
			Assert.Null(cause);
			Assert.False(adapter.VerifyUser(ClientType, "u1", "bad", out cause));
			Assert.Equal(ResourceStringDecoder.DecodeResourceString(19960), cause);
			// A client type without the expected prefix is refused before the verifier is asked.
			Assert.False(adapter.VerifyUser("other", "u1", "pw", out cause));
			Assert.Equal(ResourceStringDecoder.DecodeResourceString(19846), cause);
			// No verifier given: the default one lets everyone in.
			adapter.Initialize(null, null, null);
			Assert.True(adapter.VerifyUser(ClientType, "u1", "anything", out cause));
		}

		[Fact]
		public void TheCompositeHandsEachTypeToTheFirstHandlerThatClaimsIt()
		{
			Handler a = new Handler { Type = 340 };
			Handler b = new Handler { Type = 321 };
			CompositeConnectionHost host = new CompositeConnectionHost(a, b);
			host.HandleInformation("u1", 340, new byte[3]);
			host.HandleInformation("u1", 999, new byte[1]);
			Assert.Equal(new[] { "u1:340:3" }, a.Seen);
			Assert.Empty(b.Seen);
			Assert.Equal(new byte[] { 65 }, host.HandleQuery("u2", 321, new byte[0]));
			Assert.Null(host.HandleQuery("u2", 999, new byte[0]));
		}
	}
}
