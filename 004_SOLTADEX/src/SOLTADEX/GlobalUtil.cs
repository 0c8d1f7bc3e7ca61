namespace SOLTADEX
{
	/// <summary>
	/// Process-wide settings of the library: the licensee, the largest message, the user-ID length of
	/// the binary header and the UI helper the core draws and dispatches through.
	/// </summary>
	public static partial class GlobalUtil
	{
		/// <summary>
		/// The largest message (header and body) a connection accepts, in bytes.
		/// </summary>
		public static int MaxLengthOfMessage = 4 * 1024 * 1024;

		/// <summary>
		/// Stores the licensee and key where the licence code reads them; it grants nothing.
		/// </summary>
		public static void SetAuthorizedUser(string user, string key)
		{
			Licensing2.LicenseChecker.GetInstance().SetAuthorizedUser(user, key);
		}

		public static void SetMaxLengthOfUserID(byte maxLength)
		{
			BeaconMessageType.InitializeLayout(maxLength);
		}
	}
}
