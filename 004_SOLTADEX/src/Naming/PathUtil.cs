namespace Naming
{
	/// <summary>
	/// Destination IDs that start with the separator (or are empty) name the server or a group, not a
	/// user.
	/// </summary>
	internal static class PathUtil
	{
		public const char Separator = '#';

		public static bool IsEmptyOrStartsWithSeparator(string id)
		{
			return string.IsNullOrEmpty(id) || id[0] == Separator;
		}

		public static string PrependSeparator(string id)
		{
			return Separator + id;
		}
	}
}
