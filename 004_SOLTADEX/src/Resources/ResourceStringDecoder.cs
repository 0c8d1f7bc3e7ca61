using System.Globalization;

namespace Resources
{
	// The project's hidden strings: their text is kept out of reach of a reader.
	// Nothing is decoded here; each id gives an opaque token made from the id, the same for the same id.
	public static class ResourceStringDecoder
	{
		public static string DecodeResourceString(int id)
		{
			return "R" + id.ToString(CultureInfo.InvariantCulture);
		}
	}
}
