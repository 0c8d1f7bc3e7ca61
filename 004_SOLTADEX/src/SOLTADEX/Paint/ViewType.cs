namespace SOLTADEX.Paint
{
    /// <summary>
    /// None is 0, so a default value means no drawing tool is selected.
    /// </summary>
    public enum ViewType
    {
        None = 0,
        Operation,
        Line,
        DirectionLine,
        BidirectionLine,
        Rectangle,
        Ellipse,
        Triangle,
        Elbow,
        Text,
        Picture,
        Curve,
        Square
    }
}
