namespace SOLTADEX
{
	public class Authorization
	{
		/// <summary>
		/// Device types other than these four fall through to false, so a newly added type stays
		/// denied until it is mapped here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool Authorized(MultimediaDeviceType deviceType)
		{
			if (deviceType == MultimediaDeviceType.Camera)
			{
				return Camera;
			}
			if (deviceType == MultimediaDeviceType.Microphone)
			{
				return Microphone;
			}
			// Desktop is checked against the RemoteDesktop flag.
			if (deviceType == MultimediaDeviceType.Desktop)
			{
				return RemoteDesktop;
			}
			if (deviceType == MultimediaDeviceType.WhiteBoard)
			{
				return WhiteBoard;
			}
			return false;
		}

		public bool Camera
		{

			get;

			set;

		}

		public bool Microphone
		{

			get;

			set;

		}

		public bool RemoteDesktop
		{

			get;

			set;

		}

		public bool WhiteBoard
		{

			get;

			set;

		}
	}
}
