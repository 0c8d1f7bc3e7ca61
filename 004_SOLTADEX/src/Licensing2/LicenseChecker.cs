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

		internal void SetAuthorizedUser(string user, string key)
		{
			this.AuthorizedUser = user;
			this.ProductKey = key;
		}
	}
}
