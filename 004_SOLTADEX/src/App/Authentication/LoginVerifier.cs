/*
 * Decides whether a login is allowed. It checks the workgroup against an embedded prefix, then the
 * credentials through a pluggable verifier, then the shape of some workgroup names. Initialize
 * must run before VerifyUser.
 */
using System;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;

namespace App.Authentication
{
    class LoginVerifier : IAuthenticator
    {
        #region Private Properties
        private SOLTADEX.Server.IUserVerifier userVerifier;
        private IAgileLogger logger;
		#endregion

		#region Interface Members
		public string TranslateMessage(AgileIPE ipe, int type, string message)
		{
			return null; // nothing.
		}

		public void Initialize(SOLTADEX.Server.IUserVerifier userVerifier, IUserManager userManager, ESBasic.Loggers.IAgileLogger logger)
		{
			// A null verifier falls back to DefaultUserVerifier, which accepts any credentials.
			this.userVerifier = userVerifier == null ? new SOLTADEX.Server.DefaultUserVerifier() : userVerifier;
			this.logger = logger;
		}

		public bool VerifyUser(string workgroup, string userID, string password, out string message)
		{
			try
			{
                string userWorkgroup = Localization.ResourceCipher.ReadEmbeddedString(6310);
				message = null;
                // The prefix check runs before the credential check, so a wrong workgroup is
                // refused without consulting the verifier.
                if (!workgroup.StartsWith(userWorkgroup))
				{
					message = Localization.ResourceCipher.ReadEmbeddedString(19846);
					if (workgroup.StartsWith(Localization.ResourceCipher.ReadEmbeddedString(19886)))
					{
						message = Localization.ResourceCipher.ReadEmbeddedString(19898);
					}
					return false;
				}

				if (!this.userVerifier.VerifyUser(userID, password))
				{
					message = Localization.ResourceCipher.ReadEmbeddedString(19960);
					return false;
				}

				if (workgroup.StartsWith(userWorkgroup + Localization.ResourceCipher.ReadEmbeddedString(14076)))
				{
					// For workgroups with the longer prefix, exactly one '-' is allowed: "x-y"
					// splits into two parts and passes, while "x-y-z" splits into three and fails.
					string[] parts = workgroup.Split('-');
					if (parts.Length != 2)
					{
						message = Localization.ResourceCipher.ReadEmbeddedString(19846);
						return false;
					}
				}

				return true;
			}
			catch (Exception ee)
			{
				// Any exception, such as one from a null workgroup, is logged and becomes a
				// refusal instead of propagating.
				this.logger.Log(ee, Localization.ResourceCipher.ReadEmbeddedString(20020), ErrorLevel.High);
				message = Localization.ResourceCipher.ReadEmbeddedString(20094);
				return false;
			}
		}
		#endregion

	}
}
