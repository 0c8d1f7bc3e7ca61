namespace SOLTADEX.Passive
{
    public partial interface IPaintHelper
    {
        SoltadexImage GetCurrentPageImage(WhiteBoard.DynamicWhiteBoardConnector connector);
    }
}
