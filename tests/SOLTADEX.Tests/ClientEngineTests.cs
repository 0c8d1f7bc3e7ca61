using System;
using System.Collections.Concurrent;
using App.Authentication;
using Authentication;
using InformationHandling;
using Session.Gateway;
using Soltadex.Client;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Server;
using UserSessions;
using Xunit;

namespace SOLTADEX.Tests
{
	// The client engine (DefaultChannel, as the multimedia manager builds it) against the server wiring on loopback.
	public class ClientEngineTests
	{
		private class Verifier : IUserVerifier
		{
			public bool VerifyUser(string userID, string password) { return password == "pw"; }
		}

		private class Inbox : IConnectionHost
		{
			public BlockingCollection<string> Seen = new BlockingCollection<string>();
			public void HandleInformation(string sourceID, int informationType, byte[] info) { this.Seen.Add(sourceID + " " + informationType + " " + BitConverter.ToString(info)); }
			public byte[] HandleQuery(string sourceID, int informationType, byte[] info) { return new byte[] { (byte)(info[0] + 1) }; }
		}

		private static LoopbackEngine Server()
		{
			return new LoopbackEngine(null, users =>
			{
				UserVerifierAdapter authenticator = new UserVerifierAdapter();
				authenticator.Initialize(new Verifier(), users, new ESBasic.Loggers.EmptyAgileLogger());
				return authenticator;
			}, ServerMode.ReplaceOld);
		}

		// The engine's logon goes through its whole stack to the server and back. This client holds no product
		// key (nothing on the client calls GlobalUtil.SetAuthorizedUser), so the server's client check refuses it.
		[Fact]
		public void ARefusedLogonComesBackWithTheFailureAndTheUserIsNotOnline()
		{
			using (LoopbackEngine server = Server())
			{
				DefaultChannel cat = new DefaultChannel();
				cat.SetHeartbeatInterval(5);
				LogonResponse response = cat.Initialize("cat", "pw", "127.0.0.1", server.Port, new Inbox());
				Assert.Equal(LogonResult.Failed, response.LogonResult);
				Assert.False(server.Users.IsUserOnLine("cat"));
				Assert.Throws<Exception>(() => cat.CurrentUserID);
			}
		}
	}
}
