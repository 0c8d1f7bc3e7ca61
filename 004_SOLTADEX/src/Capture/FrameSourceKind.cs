namespace Capture
{
	/// <summary>
	/// The source a video encoder is made for: the camera, or the desktop (any other source takes the desktop settings).
	/// </summary>
	public enum FrameSourceKind
	{
		Camera = 0,
		Desktop
	}
}
