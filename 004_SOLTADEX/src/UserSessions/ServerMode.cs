namespace UserSessions
{
	/// <summary>
	/// What the user manager does when a user logs on again from another connection.
	/// </summary>
	internal enum ServerMode
	{
		/// <summary>
		/// The old connection is dropped and the user goes on over the new one.
		/// </summary>
		ReplaceOld,

		/// <summary>
		/// The new connection is closed and the old logon stays.
		/// </summary>
		IgnoreNew
	}
}
