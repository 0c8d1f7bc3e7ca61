/*
 * Declares the COM callback a sample grabber invokes with media data: SampleCB gets a sample
 * pointer, and BufferCB gets a raw buffer and its byte length; both return HRESULTs unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SOLTADEX.Engine.DShow.Core
{
    [ComImport, Guid("0579154A-2B53-4994-B0D0-E773148EFF85"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ISampleGrabberCB
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int SampleCB(double sampleTime, IntPtr sample);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int BufferCB(double sampleTime, IntPtr buffer, int bufferLen);
    }
}
