namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// 用于传输用户对应的声音大小.
    /// </summary>
    public class UserDecibel
    {
        /// <summary>
        /// 用户的ID.
        /// </summary>
        public string UserID;

        /// <summary>
        /// 该用户当前声音的分贝.
        /// </summary>
        public int Decibel;
    }
}
