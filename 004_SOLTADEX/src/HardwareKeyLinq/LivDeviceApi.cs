/*
 * Declares P/Invoke entry points into the native library sdog.so, each bound by EntryPoint to a
 * LIV_ function and called with the Cdecl convention. Open is the only call that writes a device
 * handle back, through its ref parameter, and most other calls take that handle as their first
 * argument. GetSoftwareInfo and HmacSoftware take no handle. Every function returns an int status.
 */
using System;
using System.Runtime.InteropServices;
using SOLTADEX.Communication.Basic;

namespace HardwareKeyLinq
{
	internal class LivDeviceApi
	{
		[DllImport("sdog.so", EntryPoint = "LIV_open", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Open(int mode, int index, ref nint handle);
		
		[DllImport("sdog.so", EntryPoint = "LIV_close", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Close(nint handle);
		
		[DllImport("sdog.so", EntryPoint = "LIV_passwd", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Passwd(nint handle, int type, byte[] password);
		
		[DllImport("sdog.so", EntryPoint = "LIV_read", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Read(nint handle, int block, byte[] buffer);
		
		[DllImport("sdog.so", EntryPoint = "LIV_write", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Write(nint handle, int block, byte[] buffer);
		
		[DllImport("sdog.so", EntryPoint = "LIV_encrypt", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Encrypt(nint handle, byte[] input, byte[] output);
		
		[DllImport("sdog.so", EntryPoint = "LIV_decrypt", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Decrypt(nint handle, byte[] input, byte[] output);
		
		[DllImport("sdog.so", EntryPoint = "LIV_set_passwd", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int SetPasswd(nint handle, int type, byte[] password, int retries);
		
		[DllImport("sdog.so", EntryPoint = "LIV_change_passwd", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int ChangePasswd(nint handle, int type, byte[] oldPassword, byte[] newPassword);
		
		[DllImport("sdog.so", EntryPoint = "LIV_get_hardware_info", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int GetHardwareInfo(nint handle, ref HardwareStructs.BufferInfo info);
		
		[DllImport("sdog.so", EntryPoint = "LIV_get_software_info", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int GetSoftwareInfo(ref NativeStructs.DeviceHandleInfo info);
		
		[DllImport("sdog.so", EntryPoint = "LIV_hmac", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Hmac(nint handle, byte[] text, int length, byte[] digest);
		
		[DllImport("sdog.so", EntryPoint = "LIV_hmac_software", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int HmacSoftware(byte[] text, int length, byte[] key, byte[] digest);
		
		[DllImport("sdog.so", EntryPoint = "LIV_update", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int Update(nint handle, byte[] buffer);
		
		[DllImport("sdog.so", EntryPoint = "LIV_set_key", CallingConvention = CallingConvention.Cdecl)]
		internal static extern int SetKey(nint handle, int type, byte[] key);
	}
}
