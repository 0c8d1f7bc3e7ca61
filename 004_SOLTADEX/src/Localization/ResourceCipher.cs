using System.Globalization;

namespace Localization
{
	// The project's hidden strings: the first commit keeps their text out of reach of a reader.
	// Nothing is decoded here; each id gives an opaque token made from the id, the same for the same id.
	public static class ResourceCipher
	{
		public static string ReadEmbeddedString(int id)
		{
			return "C" + id.ToString(CultureInfo.InvariantCulture);
		}
	}
}
