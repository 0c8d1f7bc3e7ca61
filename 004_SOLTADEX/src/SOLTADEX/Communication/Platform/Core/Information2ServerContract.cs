/*
 * Carries information sent to the server as a numeric type paired with a raw byte payload; this
 * class does not define what the type values mean.
 */
namespace SOLTADEX.Communication.Platform.Core
{
    /// <summary>
    /// 发到server的信息
    /// </summary>
    public class Information2ServerContract
    {
        /// <summary>
        /// info type
        /// </summary>
        private int informationType;

        /// <summary>
        /// info type
        /// </summary>
        public int InformationType
        {
            get { return informationType; }
            set { informationType = value; }
        }

        /// <summary>
        /// info
        /// </summary>
        private byte[] information;

        /// <summary>
        /// info
        /// </summary>
        public byte[] Info
        {
            // Exposed as Info over the field information; the array is stored by reference, not
            // copied.
            get { return information; }
            set { information = value; }
        }

    }

}
