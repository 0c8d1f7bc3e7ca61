using System.Drawing;

using ESBasic;

namespace SOLTADEX.Passive.Core
{
    /// <summary>
    /// Builds encoders and decoders that are fixed to one frame size.
    /// </summary>
    public interface IVideoCodecFactory
    {
        IVideoEncoder CreateVideoEncoder(Size videoSize);

        /// <summary>
        /// Swapping inside the decoder saves a separate conversion pass before encoding or after
        /// decoding.
        /// </summary>
        IVideoDecoder CreateVideoDecoder(Size videoSize, bool swapRGB_BGR);//UI线程【除非解码器不支持BGR格式，否则不应该在编码前转换，解码后转换，降低效率】
    }
}
