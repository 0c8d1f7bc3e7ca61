/*
 * Abstracts the drawing surface used by the paint model: size and bounds, coordinate conversion
 * between screen and client, cursor and Ctrl-key queries, a Paint event that supplies an
 * ISysRender, and factories for a message box and a text-editing dialog.
 */
using System;
using System.Drawing;
using SOLTADEX.Passive;
using ESBasic;


namespace SOLTADEX.Paint
{
    public interface IPaintPanel : IPanel
    {
        Object ParentWindow { get; }
        SoltadexMatrix Matrix { get; set; }
        event CbGeneric<ISysRender> Paint;
        event CbGeneric<Point, bool> MouseMove2;
        Rectangle Bounds { get; }
        int Width { get; }
        int Height { get; }
        bool IsDisposed { get;  }
        Color BackColor { get; set; }


        Point PointToScreen(Point p);
        Point PointToClient(Point p);
        Point GetCursorPosition();
        void SetCursor(SoltadexCursor cursor);
        bool IsCtrlDown();
        void Refresh();
        bool Focus();

        void ShowMessageBox(string msg);
        ITextEditForm CreateTextEditForm(string content, TextFont font);
    }

    /// <summary>
    /// The dialog returned by CreateTextEditForm; the entered text can be read from InputString and
    /// is also delivered through InputStringGot.
    /// </summary>
    public interface ITextEditForm
    {
        Point Location { get; set; }
        Size Size { get; set; }
        bool ShowDialog();
        string InputString { get; }
        event CbGeneric<string> InputStringGot;
    }
}
