using System;
using App.Authentication;
using SOLTADEX.Passive;
using UserSessions2;
using Xunit;

namespace SOLTADEX.Tests
{
	// The client's multimedia manager as 008's login window drives it, against the server wiring on loopback.
	public class ManagerTests
	{
		// The server's client check wants a licensed product key that this client does not hold (nothing on the
		// client sets one): the logon is refused, Initialize throws the server's reason, and the user is not online.
		[Fact]
		public void ARefusedLogonThrowsTheServersReason()
		{
			using (LoopbackEngine server = new LoopbackEngine(null, users =>
			{
				UserVerifierAdapter authenticator = new UserVerifierAdapter();
				authenticator.Initialize(null, users, new ESBasic.Loggers.EmptyAgileLogger());
				return authenticator;
			}, ServerMode.ReplaceOld))
			{
				IMultimediaManager manager = MultimediaManagerFactory.GetSingleton();
				Exception refused = Assert.Throws<Exception>(() => manager.Initialize("ann", "pw", "127.0.0.1", server.Port));
				Assert.Equal(Resources.ResourceStringDecoder.DecodeResourceString(20094), refused.Message);
				Assert.False(server.Users.IsUserOnLine("ann"));
				Assert.False(manager.Working);
			}
		}
	}
}
