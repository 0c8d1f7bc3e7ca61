using SOLTADEX.Passive;

namespace SOLTADEX.Contracts
{
    /// <summary>
    /// Adds no members and exposes SOLTADEXConfiguration under a contract type.
    /// </summary>
    public class SOLTADEXConfigurationContract : SOLTADEXConfiguration
    {
        public SOLTADEXConfigurationContract()
        {
        }

    }
}
