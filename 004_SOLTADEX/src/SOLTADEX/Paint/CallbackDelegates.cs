/*
 * Delegate signatures for paint change notifications. Every one except CbPage and CbInt takes the
 * int page ID first and then the affected view, view ID or collection of either; CbPage instead
 * carries a whole Page and a toNetwork flag.
 */
using System.Collections.Generic;
using System.Drawing;

namespace SOLTADEX.Paint
{
    public delegate void CbPage(Page page, bool toNetwork);
    public delegate void CbView(int pageID, IView view);
    public delegate void CbViews(int pageID, ICollection<IView> views);
    public delegate void CbViewID(int pageID, string viewID);
    public delegate void CbViewIDs(int pageID, ICollection<string> viewIDs);
    public delegate void CbViewsMoved(int pageID,List<string> views, int deltX, int deltY);
    public delegate void CbViewRotated(int pageID, string viewID, RotateAngle angle);
    public delegate void CbViewResized(int pageID, IResizeAction action, Point endPt);
    public delegate void CbInt(int index);
}
