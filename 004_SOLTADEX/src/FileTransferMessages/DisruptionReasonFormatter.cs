/*
 * Turns a FileTransDisrupttedType into display text. The text is loaded by numeric ID through
 * ResourceCipher.ReadEmbeddedString, with one ID per known type. The flag b selects between two
 * texts for three of the types, and any type not matched falls back to the enum's own name.
 */
using Localization;

using SOLTADEX.Communication.Plus.FileTransceiver;

namespace FileTransferMessages
{
    internal class DisruptionReasonFormatter
    {
        /// <summary>
        /// b only matters for DestCancel, RejectAccepting and ActiveCancel; for example, DestCancel
        /// with b false reads ID 31830, while with b true it reads 31848.
        /// </summary>
        public static string GetDisruptionText(FileTransDisrupttedType a, bool b)
        {
            string result = null;
            if (a == FileTransDisrupttedType.Timeout4FirstPackage)
            {
                result = ResourceCipher.ReadEmbeddedString(32000);
            }
            else if (a == FileTransDisrupttedType.ReliableP2PChannelClosed)
            {
                result = ResourceCipher.ReadEmbeddedString(31950);
            }
            else if (a == FileTransDisrupttedType.DestInnerError)
            {
                result = ResourceCipher.ReadEmbeddedString(31930);
            }
            else if (a == FileTransDisrupttedType.SelfOffline)
            {
                result = ResourceCipher.ReadEmbeddedString(31878);
            }
            else if (a == FileTransDisrupttedType.DestOffline)
            {
                result = ResourceCipher.ReadEmbeddedString(31866);
            }
            else if (a == FileTransDisrupttedType.DestCancel)
            {
                result = ((!b) ? ResourceCipher.ReadEmbeddedString(31830) : ResourceCipher.ReadEmbeddedString(31848));
            }
            else if (a == FileTransDisrupttedType.NetworkSpeedSlow)
            {
                result = ResourceCipher.ReadEmbeddedString(31968);
            }
            else if (a == FileTransDisrupttedType.InnerError)
            {
                result = ResourceCipher.ReadEmbeddedString(31914);
            }
            else if (a == FileTransDisrupttedType.SendThreadNotStarted)
            {
                result = ResourceCipher.ReadEmbeddedString(31980);
            }
            else if (a == FileTransDisrupttedType.RejectAccepting)
            {
                result = ((!b) ? ResourceCipher.ReadEmbeddedString(31890) : ResourceCipher.ReadEmbeddedString(31902));
            }
            else if (a == FileTransDisrupttedType.ActiveCancel)
            {
                result = ((!b) ? ResourceCipher.ReadEmbeddedString(31798) : ResourceCipher.ReadEmbeddedString(31814));
            }
            else
            {
                // Enum ToString yields the member name, or the underlying number if the value is
                // not a defined member, so the result is never null.
                result = a.ToString();
            }

            return result;
        }
    }
}
