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

        public SOLTADEXConfigurationContract(SOLTADEXConfiguration configuration)
        {
            this.SystemToken = configuration.SystemToken;
            this.Code = configuration.Code;
        }

    }
}
