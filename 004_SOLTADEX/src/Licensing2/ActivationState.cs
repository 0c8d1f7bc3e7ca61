namespace Licensing2
{
	/// <summary>
	/// The state of an install; activated installs also have their signature checked.
	/// </summary>
	internal enum ActivationState
	{
		Activated
	}
}
