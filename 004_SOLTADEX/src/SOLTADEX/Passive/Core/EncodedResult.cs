namespace SOLTADEX.Passive.Core
{
	/// <summary>
	/// One encoded video frame and whether it is a key (I) frame a decoder can start from.
	/// </summary>
	public class EncodedResult
	{
		public EncodedResult(byte[] data, bool isIFrame)
		{
			this.Data = data;
			this.IsIFrame = isIFrame;
		}

		public byte[] Data { get; private set; }

		public bool IsIFrame { get; private set; }
	}
}
