/*
 * Declares P/Invoke entry points into sdog2.so, each bound by EntryPoint to an mw_ function and
 * called with StdCall; every function returns a uint status except GetErrorDesc. Enum fills a
 * caller-supplied MW_DEVICE_INFO_CTX array, and one element of it is passed to Open, which writes
 * a handle back; that handle is the first argument of every later call down to RestoreFactory.
 * Variable-size results share one pattern: a preallocated output array plus a length passed by
 * reference. Most file and crypto calls name their target by a file-name string.
 */
using System;
using System.Runtime.InteropServices;
using SOLTADEX.Communication.Basic;

namespace MwKeyInterop
{
	internal class MwDeviceApi
	{
		/// <summary>
		/// capacity should match devices.Length so the native side knows how many elements it may
		/// fill; count is passed by reference so a value can come back. [In, Out] makes the
		/// marshaler copy element contents back into the managed array after the call.
		/// </summary>
		[DllImport("sdog2.so", EntryPoint = "mw_enum", CallingConvention = CallingConvention.StdCall)]
		public static extern uint Enum([In, Out, MarshalAs(UnmanagedType.LPArray)] MW_DEVICE_INFO_CTX[] devices, uint capacity, ref uint count);

		/// <summary>
		/// The device record is passed by reference, for example devices[0] after Enum, and the new
		/// handle is written into handle.
		/// </summary>
		[DllImport("sdog2.so", EntryPoint = "mw_open", CallingConvention = CallingConvention.StdCall)]
		public static extern uint Open(ref MW_DEVICE_INFO_CTX device, uint shareMode, ref nint handle);

		[DllImport("sdog2.so", EntryPoint = "mw_close", CallingConvention = CallingConvention.StdCall)]
		public static extern uint Close(nint handle);

		[DllImport("sdog2.so", EntryPoint = "mw_verify_pin", CallingConvention = CallingConvention.StdCall)]
		public static extern uint VerifyPin(nint handle, byte pinType, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pin);

		[DllImport("sdog2.so", EntryPoint = "mw_change_pin", CallingConvention = CallingConvention.StdCall)]
		public static extern uint ChangePin(nint handle, byte pinType, ushort limitCount, [In, MarshalAs(UnmanagedType.LPArray)] byte[] oldPin, [In, MarshalAs(UnmanagedType.LPArray)] byte[] newPin);

		[DllImport("sdog2.so", EntryPoint = "mw_set_pid", CallingConvention = CallingConvention.StdCall)]
		public static extern uint SetPid(nint handle, [In, MarshalAs(UnmanagedType.LPArray)] byte[] seed, uint seedLength);

		[DllImport("sdog2.so", EntryPoint = "mw_control", CallingConvention = CallingConvention.StdCall)]
		public static extern uint Control(nint handle, byte controlCode, [In, MarshalAs(UnmanagedType.LPArray)] byte[] input, uint inputLength, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] output, uint outputSize, ref uint outputLength);

		[DllImport("sdog2.so", EntryPoint = "mw_get_device_info", CallingConvention = CallingConvention.StdCall)]
		public static extern uint GetDeviceInfo(nint handle, byte infoItem, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] buffer, ref uint bufferLength);

		/// <summary>
		/// Binds the same native mw_get_device_info as GetDeviceInfo, but marshals the result into
		/// an MW_DEVICE_ALL_ITEM_INFO struct instead of a byte array. infoLength travels by
		/// reference just as bufferLength does.
		/// </summary>
		[DllImport("sdog2.so", EntryPoint = "mw_get_device_info", CallingConvention = CallingConvention.StdCall)]
		public static extern uint GetDeviceAllItemInfo(nint handle, byte infoItem, ref MW_DEVICE_ALL_ITEM_INFO info, ref uint infoLength);

		[DllImport("sdog2.so", EntryPoint = "mw_get_device_status", CallingConvention = CallingConvention.StdCall)]
		public static extern uint GetDeviceStatus(nint handle, ref MW_DEVICE_STATUS status);

		[DllImport("sdog2.so", EntryPoint = "mw_enum_file", CallingConvention = CallingConvention.StdCall)]
		public static extern uint EnumFile(nint handle, [Out, MarshalAs(UnmanagedType.LPArray)] MW_FILE_PROPERTY[] files, uint capacity, ref uint count);

		[DllImport("sdog2.so", EntryPoint = "mw_create_file", CallingConvention = CallingConvention.StdCall)]
		public static extern uint CreateFile(nint handle, ref MW_FILE_PROPERTY property);

		[DllImport("sdog2.so", EntryPoint = "mw_read_file", CallingConvention = CallingConvention.StdCall)]
		public static extern uint ReadFile(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, uint offset, uint length, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] buffer);

		[DllImport("sdog2.so", EntryPoint = "mw_write_file", CallingConvention = CallingConvention.StdCall)]
		public static extern uint WriteFile(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, uint offset, uint length, [In, MarshalAs(UnmanagedType.LPArray)] byte[] buffer);

		[DllImport("sdog2.so", EntryPoint = "mw_delete_file", CallingConvention = CallingConvention.StdCall)]
		public static extern uint DeleteFile(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName);

		[DllImport("sdog2.so", EntryPoint = "mw_get_file_property", CallingConvention = CallingConvention.StdCall)]
		public static extern uint GetFileProperty(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, ref MW_FILE_PROPERTY property);

		[DllImport("sdog2.so", EntryPoint = "mw_sym_encrypt", CallingConvention = CallingConvention.StdCall)]
		public static extern uint SymEncrypt(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, byte mode, [In, MarshalAs(UnmanagedType.LPArray)] byte[] iv, [In, MarshalAs(UnmanagedType.LPArray)] byte[] input, uint inputLength, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] output, ref uint outputLength);

		[DllImport("sdog2.so", EntryPoint = "mw_sym_decrypt", CallingConvention = CallingConvention.StdCall)]
		public static extern uint SymDecrypt(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, byte mode, [In, MarshalAs(UnmanagedType.LPArray)] byte[] iv, [In, MarshalAs(UnmanagedType.LPArray)] byte[] input, uint inputLength, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] output, ref uint outputLength);

		[DllImport("sdog2.so", EntryPoint = "mw_rsa_encrypt", CallingConvention = CallingConvention.StdCall)]
		public static extern uint RsaEncrypt(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, byte padding, [In, MarshalAs(UnmanagedType.LPArray)] byte[] input, uint inputLength, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] output, ref uint outputLength);

		[DllImport("sdog2.so", EntryPoint = "mw_rsa_decrypt", CallingConvention = CallingConvention.StdCall)]
		public static extern uint RsaDecrypt(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, byte padding, [In, MarshalAs(UnmanagedType.LPArray)] byte[] input, uint inputLength, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] output, ref uint outputLength);

		[DllImport("sdog2.so", EntryPoint = "mw_signature", CallingConvention = CallingConvention.StdCall)]
		public static extern uint Sign(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, byte hashAlgorithm, [In, MarshalAs(UnmanagedType.LPArray)] byte[] input, uint inputLength, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] signature, ref uint signatureLength);

		[DllImport("sdog2.so", EntryPoint = "mw_verify_sign", CallingConvention = CallingConvention.StdCall)]
		public static extern uint VerifySign(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, byte hashAlgorithm, [In, MarshalAs(UnmanagedType.LPArray)] byte[] input, uint inputLength, [In, MarshalAs(UnmanagedType.LPArray)] byte[] signature, uint signatureLength);

		[DllImport("sdog2.so", EntryPoint = "mw_hmac_calc", CallingConvention = CallingConvention.StdCall)]
		public static extern uint HmacCalc(nint handle, [In, MarshalAs(UnmanagedType.LPStr)] string fileName, [In, MarshalAs(UnmanagedType.LPArray)] byte[] input, uint inputLength, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] output, ref uint outputLength);

		[DllImport("sdog2.so", EntryPoint = "mw_make_update_pkg", CallingConvention = CallingConvention.StdCall)]
		public static extern uint MakeUpdatePkg(nint handle, uint flags, [In, MarshalAs(UnmanagedType.LPArray)] byte[] serialNumber, [In, Out, MarshalAs(UnmanagedType.LPArray)] MW_UPDADE_FILE_CTX[] files, uint fileCount, [Out, MarshalAs(UnmanagedType.LPArray)] byte[] package, ref uint packageLength);

		[DllImport("sdog2.so", EntryPoint = "mw_update", CallingConvention = CallingConvention.StdCall)]
		public static extern uint Update(nint handle, [In, MarshalAs(UnmanagedType.LPArray)] byte[] package, uint packageLength);

		[DllImport("sdog2.so", EntryPoint = "mw_restore_factory", CallingConvention = CallingConvention.StdCall)]
		public static extern uint RestoreFactory(nint handle);

		[DllImport("sdog2.so", EntryPoint = "mw_get_error_desc", CallingConvention = CallingConvention.StdCall)]
		public static extern string GetErrorDesc(uint errorCode, uint language);
	}
}
