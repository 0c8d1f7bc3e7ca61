namespace Naming
{
	/// <summary>
	/// Destination IDs that start with the separator (or are empty) name the server or a group, not a
	/// user; so does the server's own ID (hidden string #23612), under which the server sends and the
	/// client addresses the server.
	/// </summary>
	internal static class PathUtil
	{
		public const char Separator = '#';

		public static bool IsEmptyOrStartsWithSeparator(string id)
		{
			return string.IsNullOrEmpty(id) || id[0] == Separator || id == Resources.ResourceStringDecoder.DecodeResourceString(23612);
		}

		public static string PrependSeparator(string id)
		{
			return Separator + id;
		}
	}
}
