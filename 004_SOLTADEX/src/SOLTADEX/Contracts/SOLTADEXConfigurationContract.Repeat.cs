namespace SOLTADEX.Contracts
{
    /// <summary>
    /// Adds no members; every setting and behavior comes from SOLTADEXConfiguration.
    /// </summary>
    public class SOLTADEXConfigurationContract : SOLTADEXConfiguration
    {

    }
}
