namespace SOLTADEX.Paint
{
	/// <summary>
	/// Where the server keeps the whiteboard works, one per group: the whiteboard relay asks it for the
	/// work of a group.
	/// </summary>
	internal abstract class PaintHostBase
	{
		public abstract Work GetWork(string workName);
	}
}
