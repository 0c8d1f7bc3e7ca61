using System;

using ESBasic;

namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Decodes frames and can render them itself when GPU rendering is on.
    /// </summary>
    public interface IVideoDecoder
    {
        /// <summary>
        /// With GpuRendering true the result is always null, because frames stay on the GPU.
        /// </summary>
        byte[] Decode(byte[] dataBuffer, bool copyDataFromGPU);//把解码器占用的内存复制一份返回。GpuRendering=true时，该值恒定为null。

        event CbGeneric<byte[]> FrameDecoded;

        //UI线程，创建PictureBox后调用
        void ChangeRenderRegion(int x, int y, int w, int h);
        /// <summary>
        /// Window handle that the DXVA2 hardware path renders into.
        /// </summary>
        void ChangeDxva2HWND(IntPtr hwnd);

        void RenderOnUIRefreshed();

        bool GpuRendering { get; }

        bool GpuDecode { get; }

        void Close();
    }
}
