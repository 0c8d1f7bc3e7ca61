using System.Drawing;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// Panel that scales its content from a standard size.
    /// </summary>
    public interface IScalePanel<TPanelCore>
    {
        void SetStandardSize(Size _standardSize);

        bool FillContainerAlways { get; set; }

        TPanelCore Core { get; }
    }
}
