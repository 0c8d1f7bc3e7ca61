namespace SOLTADEX.Communication.Plus.Application
{
	/// <summary>
	/// A customised message with its tag, carried as one blob.
	/// </summary>
	public class BlobAndTagContract
	{
		public BlobAndTagContract()
		{
		}

		public BlobAndTagContract(byte[] message, string tag)
		{
			this.Message = message;
			this.Tag = tag;
		}

		public byte[] Message { get; set; }

		public string Tag { get; set; }
	}
}
