namespace ConnectionServer
{
	/// <summary>
	/// What the licence is bound to; each binding has its own check before the accept loop listens.
	/// </summary>
	internal enum LicenseStatus
	{
		Online,
		Dongle,
		MachineBound,
		DongleAndMachine
	}
}
