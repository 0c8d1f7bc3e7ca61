namespace SOLTADEX.Paint
{
    /// <summary>
    /// The eight grab handles of a rectangle: four corners and four edge midpoints.
    /// </summary>
    public enum RectHotPointPosition
    {
        LeftTop = 0,
        RightTop,
        LeftBot,
        RightBot,
        LeftMid,
        RightMid,
        TopMid,
        BotMid
    }
}
