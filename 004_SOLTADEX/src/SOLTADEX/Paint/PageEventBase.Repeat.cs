/*
 * Holds the subscriber lists for a page's view events and property-change events, so a derived
 * class can raise them through the protected delegate fields. Each event has explicit add and
 * remove accessors that combine a handler into its field or remove it. Every field is marked
 * NonSerialized, so a serialized page writes no subscribers, and a deserialized page starts with
 * all of them null. ClearEventHandler drops every subscriber at once, and listeners must subscribe
 * again before they hear anything.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ESBasic;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 页面事件基类
    /// </summary>
    [Serializable]
    public class PageEventBase
    {
        #region 事件
        /// <summary>
        /// NonSerialized keeps handlers, and the objects they reference, out of the serialized
        /// page; after deserialization this field is null until something subscribes.
        /// </summary>
        [NonSerialized]
        protected CbGeneric<int> viewChanged;//int viewID
        /// <summary>
        /// Delegate.Combine returns the new handler alone when the field is still null, and
        /// Delegate.Remove returns null once the last handler is gone, so code that raises the
        /// event must check the field for null first.
        /// </summary>
        public event CbGeneric<int> ViewChanged//int viewID
        {
            add
            {
                // Adding the same handler twice puts it in the list twice, and it is then called
                // twice each time the event is raised; one remove takes out only the last copy.
                viewChanged = (CbGeneric<int>)Delegate.Combine(viewChanged, value);
            }
            remove
            {
                // Removing a handler that was never added leaves the field unchanged rather than
                // failing.
                viewChanged = (CbGeneric<int>)Delegate.Remove(viewChanged, value);
            }
        }

        [NonSerialized]
        protected CbView viewAdded;//ProxyView vp, int afterID
        public event CbView ViewAdded//ProxyView vp, int afterID
        {
            add
            {
                // The cast is needed because Combine returns the base Delegate type; it holds
                // because both operands are CbView or null.
                viewAdded = (CbView)Delegate.Combine(viewAdded, value);
            }
            remove
            {
                viewAdded = (CbView)Delegate.Remove(viewAdded, value);
            }
        }

        /// <summary>
        /// ViewRemoved and the ordering events below share the CbViewID delegate type, so one
        /// handler method can be attached to several of them.
        /// </summary>
        [NonSerialized]
        protected CbViewID viewRemoved;
        public event CbViewID ViewRemoved
        {
            add
            {
                viewRemoved = (CbViewID)Delegate.Combine(viewRemoved, value);
            }
            remove
            {
                viewRemoved = (CbViewID)Delegate.Remove(viewRemoved, value);
            }
        }

        [NonSerialized]
        protected CbViewsMoved viewsMoved;
        public event CbViewsMoved ViewsMoved
        {
            add
            {
                viewsMoved = (CbViewsMoved)Delegate.Combine(viewsMoved, value);
            }
            remove
            {
                viewsMoved = (CbViewsMoved)Delegate.Remove(viewsMoved, value);
            }
        }

        [NonSerialized]
        protected CbViewID viewTopMost;//int viewID
        public event CbViewID ViewTopMost//int viewID
        {
            add
            {
                viewTopMost = (CbViewID)Delegate.Combine(viewTopMost, value);
            }
            remove
            {
                viewTopMost = (CbViewID)Delegate.Remove(viewTopMost, value);
            }
        }

        [NonSerialized]
        protected CbViewID viewBotMost;//int viewID
        public event CbViewID ViewBotMost//int viewID
        {
            add
            {
                viewBotMost = (CbViewID)Delegate.Combine(viewBotMost, value);
            }
            remove
            {
                viewBotMost = (CbViewID)Delegate.Remove(viewBotMost, value);
            }
        }

        [NonSerialized]
        protected CbViewID viewTopStep;//int viewID
        public event CbViewID ViewTopStep//int viewID
        {
            add
            {
                viewTopStep = (CbViewID)Delegate.Combine(viewTopStep, value);
            }
            remove
            {
                viewTopStep = (CbViewID)Delegate.Remove(viewTopStep, value);
            }
        }

        [NonSerialized]
        protected CbViewID viewBotStep;//int viewID
        public event CbViewID ViewBotStep//int viewID
        {
            add
            {
                viewBotStep = (CbViewID)Delegate.Combine(viewBotStep, value);
            }
            remove
            {
                viewBotStep = (CbViewID)Delegate.Remove(viewBotStep, value);
            }
        }

        [NonSerialized]
        protected CbViewRotated viewRotated;//int viewID, int oldAngle, int newAngle
        public event CbViewRotated ViewRotated//int viewID, int oldAngle, int newAngle
        {
            add
            {
                viewRotated = (CbViewRotated)Delegate.Combine(viewRotated, value);
            }
            remove
            {
                viewRotated = (CbViewRotated)Delegate.Remove(viewRotated, value);
            }
        }

        [NonSerialized]
        protected CbViewResized viewResized;//int viewID, Rectangle oldBoundary, Rectangle newBoundary
        public event CbViewResized ViewResized
        {
            add
            {
                viewResized = (CbViewResized)Delegate.Combine(viewResized, value);
            }
            remove
            {
                viewResized = (CbViewResized)Delegate.Remove(viewResized, value);
            }
        }
        /// <summary>
        /// Same pattern as the events above: a null field means no one is listening, and the
        /// accessors themselves never raise anything.
        /// </summary>
        [NonSerialized]
        protected CbViewID pictureViewSetAsBackImage;
        public event CbViewID PictureViewSetAsBackImage//viewID
        {
            add
            {
                pictureViewSetAsBackImage = (CbViewID)Delegate.Combine(pictureViewSetAsBackImage, value);
            }
            remove
            {
                pictureViewSetAsBackImage = (CbViewID)Delegate.Remove(pictureViewSetAsBackImage, value);
            }
        }

        /// <summary>
        /// pageCleared has the same delegate type as viewChanged, so a handler attached to the
        /// wrong one of the two still compiles.
        /// </summary>
        [NonSerialized]
        protected CbGeneric<int> pageCleared;//page id
        public event CbGeneric<int> PageCleared
        {
            add
            {
                pageCleared = (CbGeneric<int>)Delegate.Combine(pageCleared, value);
            }
            remove
            {
                pageCleared = (CbGeneric<int>)Delegate.Remove(pageCleared, value);
            }
        }

        /// <summary>
        /// The six property-change events from here on all take an int and a string, followed by a
        /// value whose type matches the property: Color, Color, bool, float, TextFont or string.
        /// </summary>
        [NonSerialized]
        protected CbGeneric<int,string, Color> filledColorChanged;
        public event CbGeneric<int, string, Color> FilledColorChanged
        {
            add
            {
                filledColorChanged = (CbGeneric<int, string, Color>)Delegate.Combine(filledColorChanged, value);
            }
            remove
            {
                filledColorChanged = (CbGeneric<int, string, Color>)Delegate.Remove(filledColorChanged, value);
            }
        }

        [NonSerialized]
        protected CbGeneric<int, string, Color> lineColorChanged;
        public event CbGeneric<int, string, Color> LineColorChanged
        {
            add
            {
                lineColorChanged = (CbGeneric<int, string, Color>)Delegate.Combine(lineColorChanged, value);
            }
            remove
            {
                lineColorChanged = (CbGeneric<int, string, Color>)Delegate.Remove(lineColorChanged, value);
            }
        }

        /// <summary>
        /// Because these fields are protected, a derived class can also replace a whole handler
        /// list by assignment, bypassing add and remove.
        /// </summary>
        [NonSerialized]
        protected CbGeneric<int, string, bool> lineDashChanged;
        public event CbGeneric<int, string, bool> LineDashChanged
        {
            add
            {
                lineDashChanged = (CbGeneric<int, string, bool>)Delegate.Combine(lineDashChanged, value);
            }
            remove
            {
                lineDashChanged = (CbGeneric<int, string, bool>)Delegate.Remove(lineDashChanged, value);
            }
        }
        
        [NonSerialized]
        protected CbGeneric<int, string, float> lineWidthChanged;
        public event CbGeneric<int, string, float> LineWidthChanged
        {
            add
            {
                lineWidthChanged = (CbGeneric<int, string, float>)Delegate.Combine(lineWidthChanged, value);
            }
            remove
            {
                lineWidthChanged = (CbGeneric<int, string, float>)Delegate.Remove(lineWidthChanged, value);
            }
        }

        [NonSerialized]
        protected CbGeneric<int, string, TextFont> textFontChanged;
        public event CbGeneric<int, string, TextFont> TextFontChanged
        {
            add
            {
                textFontChanged = (CbGeneric<int, string, TextFont>)Delegate.Combine(textFontChanged, value);
            }
            remove
            {
                textFontChanged = (CbGeneric<int, string, TextFont>)Delegate.Remove(textFontChanged, value);
            }
        }

        [NonSerialized]
        protected CbGeneric<int, string, string> contentChanged;
        public event CbGeneric<int, string, string> ContentChanged
        {
            add
            {
                contentChanged = (CbGeneric<int, string, string>)Delegate.Combine(contentChanged, value);
            }
            remove
            {
                contentChanged = (CbGeneric<int, string, string>)Delegate.Remove(contentChanged, value);
            }
        }

     
        #endregion 事件


        /// <summary>
        /// Sets every backing field to null instead of removing handlers one by one. This detaches
        /// all subscribers of all eighteen events in one step, including handlers whose owners no
        /// longer hold a reference to them.
        /// </summary>
        public void ClearEventHandler()
        {
            //关于page的事件
            this.viewChanged = null;
            this.viewAdded = null;
            this.viewRemoved = null;
            this.viewsMoved = null;
            this.viewTopMost = null;
            this.viewBotMost = null;
            this.viewTopStep = null;
            this.viewBotStep = null;
            this.viewRotated = null;
            viewResized = null;
            this.pictureViewSetAsBackImage = null;
            this.pageCleared = null;

            // Property-change subscribers are cleared as well, so after this call the page reports
            // no fill, line, font or content change until handlers are attached again.
            this.filledColorChanged = null;//属性改变
            this.lineColorChanged = null;//属性改变
            this.lineDashChanged = null;//属性改变
            this.lineWidthChanged = null;//属性改变
            this.textFontChanged = null;
            // Any event added to this class must also be nulled here, or its subscribers survive a
            // call meant to detach everything.
            this.contentChanged = null;
        }
    }
}
