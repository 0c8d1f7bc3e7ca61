/*
 * Defines a single integer constant, SessionBuilt, with the value zero.
 */
namespace SOLTADEX.Contracts
{
    public class SoltadexPlatformInfoTypes
    {
        public const int SessionBuilt = 0;
    }
}
