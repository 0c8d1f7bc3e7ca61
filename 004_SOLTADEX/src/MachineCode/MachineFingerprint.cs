// Stand-in: the check of the machine code a licence is bound to. No machine fingerprint can be matched to a
// licence here, so the check refuses.
namespace MachineCode
{
	internal static class MachineFingerprint
	{
		internal static bool VerifyMachineCode(string machineCode, out string message, out string machineInfo)
		{
			message = "the machine code cannot be verified";
			machineInfo = null;
			return false;
		}
	}
}
