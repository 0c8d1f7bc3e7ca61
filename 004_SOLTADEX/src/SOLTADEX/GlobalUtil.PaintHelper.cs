using SOLTADEX.Passive;

namespace SOLTADEX
{
	public static partial class GlobalUtil
	{
		private static IPaintHelper paintHelper;

		public static void SetPaintHelper(IPaintHelper helper)
		{
			paintHelper = helper;
		}

		/// <summary>
		/// The UI helper the core draws images and runs UI actions through (set by the client at start).
		/// </summary>
		public static IPaintHelper UiDispatcher
		{
			get { return paintHelper; }
		}
	}
}
