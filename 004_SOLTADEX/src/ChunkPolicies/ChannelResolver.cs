/*
 * Turns a stored channel id into a ConnectionLimits value. SetChannelId should be called before
 * ResolveEndpoint, or the id used is the default 0.
 */
namespace ChunkPolicies
{
    using System.Runtime.CompilerServices;
    using Limits;
    using lKlEcekSNMiPb66QtVL;

    internal class ChannelResolver : ResolverBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public int GetChannelId()
        {
            return this.channelId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public void SetChannelId(int value)
        {
            this.channelId = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ConnectionLimits ResolveEndpoint(string address)
        {
            // Each call builds a new ConnectionLimits from the current channel id and 0, so a
            // later SetChannelId does not change limits already returned.
            return new ConnectionLimits(this.channelId, 0);
        }

        private int channelId;
    }
}
