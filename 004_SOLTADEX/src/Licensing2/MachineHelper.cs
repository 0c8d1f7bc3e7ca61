// Stand-in: the machine-code part of the licence. No licence for this machine can be read here, so every
// machine counts as beyond it and the check refuses.
namespace Licensing2
{
	internal static class MachineHelper
	{
		internal static bool IsGreater(string machineCode)
		{
			return true;
		}
	}
}
