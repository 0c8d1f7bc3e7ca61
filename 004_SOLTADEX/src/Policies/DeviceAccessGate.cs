using System;
using YZPU5OfG9pdEQ2ZNomm;
using Resources;
using SOLTADEX;
using System.Runtime.CompilerServices;


#pragma warning disable
namespace Policies
{
	class DeviceAccessGate
	{

		internal static bool IsReady;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Authorization BuildAllPermissions()
		{
			// Returns a new instance on each call, so a caller can clear flags without changing
			// the set another caller holds.
			Authorization authorization = new Authorization();
			authorization.Camera = true;
			authorization.Microphone = true;
			authorization.RemoteDesktop = true;
			authorization.WhiteBoard = true;
			return authorization;
		}

		internal static int RetryCount;

		internal static int DelaySeconds;

		internal static bool IsSuspended;

		/// <summary>
		/// Nothing grants the exemption, so the gate applies.
		/// </summary>
		internal static bool IsExempt;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool HasDefaultOrLegacyState()
		{
			return fc4ZThfjl86ayP0plG2.UB44xr4XhOo().Lbx4xDY9hKe == ResourceStringDecoder.DecodeResourceString(0) || fc4ZThfjl86ayP0plG2.UB44xr4XhOo().Lbx4xDY9hKe == ResourceStringDecoder.DecodeResourceString(20);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ThrowIfExpired(bool enforce)
		{
			// Expiry is checked only while Vjy4xzMAfvk is true, and the comparison uses local
			// time, so clock or time-zone changes move the cut-off.
			if (fc4ZThfjl86ayP0plG2.UB44xr4XhOo().Vjy4xzMAfvk && DateTime.Now > fc4ZThfjl86ayP0plG2.UB44xr4XhOo().gFf4Tb2Z9tn)
			{
				throw new Exception(ResourceStringDecoder.DecodeResourceString(44));
			}

		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		static DeviceAccessGate()
		{
			IsReady = true;
			RetryCount = 15;
			DelaySeconds = 30;
			IsSuspended = false;
		}
	}
}
#pragma warning restore
