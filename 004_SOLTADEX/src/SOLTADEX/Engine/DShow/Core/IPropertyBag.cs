/*
 * Declares the COM property-bag interface so managed code can get and set named VARIANT values on
 * a COM object that implements it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SOLTADEX.Engine.DShow.Core
{
     [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),Guid("55272A00-42CB-11CE-8135-00AA004BB851")]
    interface IPropertyBag
    {
        /// <summary>
        /// PreserveSig hands back the HRESULT as the int result instead of throwing, so callers
        /// must test it themselves.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Read([In, MarshalAs(UnmanagedType.LPWStr)] string propertyName,
            [In, Out, MarshalAs(UnmanagedType.Struct)] ref object pVar, [In] IntPtr pErrorLog);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Write([In, MarshalAs(UnmanagedType.LPWStr)] string propertyName,
            [In, MarshalAs(UnmanagedType.Struct)] ref object pVar);
    };
}
