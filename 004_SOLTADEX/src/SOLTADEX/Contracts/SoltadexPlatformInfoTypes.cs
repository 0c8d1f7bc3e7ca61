/*
 * Holds integer constants; SessionBuilt is zero and the only value defined.
 */
namespace SOLTADEX.Contracts
{
    public class SoltadexPlatformInfoTypes
    {
        public const int SessionBuilt = 0;
    }
}
