using System.Globalization;

namespace Localization
{
	// The project's hidden strings: the first commit keeps their text out of reach of a reader.
	// Nothing is decoded here; each id gives an opaque token made from the id, the same for the same id.
	public static class StringResources
	{
		public static string TqyD7f2sA4(int id)
		{
			return "S" + id.ToString(CultureInfo.InvariantCulture);
		}

		public static string GetString(int id)
		{
			return TqyD7f2sA4(id);
		}
	}
}
