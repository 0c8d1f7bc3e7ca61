/*
 * Maps each reason a file transfer was interrupted to display text from the resource strings,
 * choosing a different text for the sending and receiving sides where the side matters.
 */
using SOLTADEX.Communication.Plus.FileTransceiver;
using Resources;

namespace FileTransferDiagnostics
{
    /// <summary>
    /// 将文件传输中断的原因转换为描述文本.
    /// </summary>
    internal class DisruptionDescriber
    {
        /// <summary>
        /// Cancel, destination cancel and rejection each have separate strings for sender and
        /// receiver, so isSender matters only there. The offline, inner error, channel, speed,
        /// thread and first-package timeout cases share one string for both sides.
        /// </summary>
        public static string GetDisruptionDescription(FileTransDisrupttedType type, bool isSender)
        {
            switch (type)
            {
                case FileTransDisrupttedType.ActiveCancel:
                    return isSender ? ResourceStringDecoder.DecodeResourceString(31834) : ResourceStringDecoder.DecodeResourceString(31818);
                case FileTransDisrupttedType.DestCancel:
                    return isSender ? ResourceStringDecoder.DecodeResourceString(31868) : ResourceStringDecoder.DecodeResourceString(31850);
                case FileTransDisrupttedType.DestOffline:
                    return ResourceStringDecoder.DecodeResourceString(31886);
                case FileTransDisrupttedType.SelfOffline:
                    return ResourceStringDecoder.DecodeResourceString(31898);
                case FileTransDisrupttedType.RejectAccepting:
                    return isSender ? ResourceStringDecoder.DecodeResourceString(31922) : ResourceStringDecoder.DecodeResourceString(31910);
                case FileTransDisrupttedType.InnerError:
                    return ResourceStringDecoder.DecodeResourceString(31934);
                case FileTransDisrupttedType.DestInnerError:
                    return ResourceStringDecoder.DecodeResourceString(31950);
                case FileTransDisrupttedType.ReliableP2PChannelClosed:
                    return ResourceStringDecoder.DecodeResourceString(31970);
                case FileTransDisrupttedType.NetworkSpeedSlow:
                    return ResourceStringDecoder.DecodeResourceString(31988);
                case FileTransDisrupttedType.SendThreadNotStarted:
                    return ResourceStringDecoder.DecodeResourceString(32000);
                case FileTransDisrupttedType.Timeout4FirstPackage:
                    return ResourceStringDecoder.DecodeResourceString(32020);
                // Any value without a case, including one not defined in the enum, falls back to
                // Enum.ToString. That gives the member name, or its number when the value is
                // undefined, so the result is still some text.
                default:
                    return type.ToString();
            }
        }
    }
}
