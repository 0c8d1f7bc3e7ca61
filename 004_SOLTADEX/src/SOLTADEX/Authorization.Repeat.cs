/*
 * Holds one permission flag for each of four multimedia device kinds and maps a
 * MultimediaDeviceType to its flag, so callers can ask whether that device is allowed.
 */
using System.Runtime.CompilerServices;

namespace SOLTADEX
{
	public class Authorization
	{
		/// <summary>
		/// All four flags start false, so a new instance denies every device until its setters are
		/// called.
		/// </summary>
		private bool camera;

		private bool microphone;

		private bool remoteDesktop;

		private bool whiteBoard;

		public bool Camera
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return camera;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				camera = value;
			}
		}

		public bool Microphone
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return microphone;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				microphone = value;
			}
		}

		public bool RemoteDesktop
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return remoteDesktop;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				remoteDesktop = value;
			}
		}

		public bool WhiteBoard
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return whiteBoard;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				whiteBoard = value;
			}
		}

		/// <summary>
		/// Compares deviceType against each known value in turn and returns the matching flag; any
		/// other value falls through to false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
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
			// The Desktop device type is answered by the RemoteDesktop flag.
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
	}
}
