namespace SOLTADEX.Paint
{
    /// <summary>
    /// Values equal the zoom percent, so 150 means 1.5x.
    /// </summary>
    public enum PageZoomFactor
    {
        Percent25 = 25,
        Percent50 = 50,
        Percent75 = 75,
        Percent100 = 100,
        Percent125 = 125,
        Percent150 = 150,
        Percent200 = 200
    }
}
