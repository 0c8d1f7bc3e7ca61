/*
 * Assigns fixed values 0 to 3 to file-transfer package kinds, including folder steps.
 */
namespace SOLTADEX.Communication.Plus.FileTransceiver
{
    public enum PackageType
    {
        FileTransferingPackage = 0,
        FoldTransferingNextFile = 1,
        NewChildFolder = 2,
        Finished = 3
    }
}
