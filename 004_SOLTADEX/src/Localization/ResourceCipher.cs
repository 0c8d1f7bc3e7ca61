namespace Localization
{
	// The project's hidden strings: their text is kept out of reach of a reader.
	// Nothing is decoded here; each id gives an opaque token made from the id, the same for the same id.
	// It is the same table as Resources.ResourceStringDecoder under another name, so the same id gives the same token.
	public static class ResourceCipher
	{
		public static string ReadEmbeddedString(int id)
		{
			return Resources.ResourceStringDecoder.DecodeResourceString(id);
		}
	}
}
