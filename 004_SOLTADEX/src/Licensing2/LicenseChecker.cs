namespace Licensing2
{
	/// <summary>
	/// The licence values of this process as GlobalUtil.SetAuthorizedUser gives them: the authorized user
	/// and the product key that logon and the licence service are sent. Holding them grants nothing.
	/// </summary>
	internal class LicenseChecker
	{
		private static readonly LicenseChecker instance = new LicenseChecker();

		public static LicenseChecker GetInstance()
		{
			return instance;
		}

		public string AuthorizedUser { get; private set; }

		public string ProductKey { get; private set; }

		/// <summary>
		/// Why the transport may not start again: null only for a licence that is verified, and no licence
		/// can be verified here, so it always names the user it holds.
		/// </summary>
		public string GetStatusMessage()
		{
			return string.Format("The licence of '{0}' is not verified.", this.AuthorizedUser);
		}

		internal void SetAuthorizedUser(string user, string key)
		{
			this.AuthorizedUser = user;
			this.ProductKey = key;
		}
	}
}
