// Stand-in: the obfuscator's runtime hook that some contract constructors call first; nothing in the tree shows what it prepares, so it does nothing.
namespace ContractRuntime
{
	internal static class Bootstrapper
	{
		internal static void Prepare()
		{
		}
	}
}
