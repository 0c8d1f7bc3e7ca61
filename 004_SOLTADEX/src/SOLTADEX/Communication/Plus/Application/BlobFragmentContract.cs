namespace SOLTADEX.Communication.Plus.Application
{
	/// <summary>
	/// One fragment of a blob (a large customised information) sent as several messages.
	/// </summary>
	public class BlobFragmentContract
	{
		public BlobFragmentContract()
		{
		}

		public BlobFragmentContract(int blobID, int informationType, int fragmentIndex, byte[] fragment, bool isLast)
		{
			this.BlobID = blobID;
			this.InformationType = informationType;
			this.FragmentIndex = fragmentIndex;
			this.Fragment = fragment;
			this.IsLast = isLast;
		}

		public int BlobID { get; set; }

		public int InformationType { get; set; }

		public int FragmentIndex { get; set; }

		public byte[] Fragment { get; set; }

		public bool IsLast { get; set; }
	}
}
