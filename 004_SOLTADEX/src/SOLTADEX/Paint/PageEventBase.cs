/*
 * Gives each page notification its own protected delegate field and a public event whose add and
 * remove accessors write to that field, so code deriving from this class can invoke the field
 * directly. Every field is marked NonSerialized, so serializing a page stores none of its
 * subscribers, and after deserialization each field starts out null and handlers must subscribe
 * again. Subscribing and unsubscribing can happen in any order. ClearEventHandler sets every field
 * back to null in one call, dropping all subscribers at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SOLTADEX.Paint
{	 
    /// <summary>
    /// This class defines the page's view events.
    /// </summary>
 
	[Serializable()]
	public class PageEventBase
	{
		/// <summary>
		/// All views changed.
		/// </summary>
        [NonSerialized]     
		protected ESBasic.CbGeneric<int> viewChanged;
        /// <summary>
        /// Explicit accessors are needed here because the event is backed by the protected
        /// viewChanged field declared just above, not by a field the compiler generates.
        /// </summary>
        public event ESBasic.CbGeneric<int> ViewChanged
        {
            add
            {
                // Delegate.Combine returns the base Delegate type, so the result has to be cast
                // back. If the field is null, Combine returns the new handler itself. If the same
                // handler is added twice, it stays in the list twice and runs twice per
                // notification.
                this.viewChanged = (ESBasic.CbGeneric<int>)System.Delegate.Combine(this.viewChanged, value);
            }
            remove
            {
                // Delegate.Remove drops only the last matching entry. For example, a handler added
                // twice and removed once still runs one time. Removing a handler that was never
                // added leaves the field unchanged, and removing the only handler sets the field
                // to null.
                this.viewChanged = (ESBasic.CbGeneric<int>)System.Delegate.Remove(this.viewChanged, value);
            }
        }

		/// <summary>
		/// A view was added.
		/// </summary>
        [NonSerialized]      
		protected CbView viewAdded;
        /// <summary>
        /// These accessors use the += operator rather than Delegate.Combine, but on a delegate
        /// field += compiles to a Delegate.Combine call and a cast. They behave like the
        /// ViewChanged accessors, including on null and on duplicate handlers.
        /// </summary>
        public event CbView ViewAdded
        {
            add
            {
                this.viewAdded += value;
            }
            remove
            {
                // On a delegate field, -= compiles to Delegate.Remove. It drops the last matching
                // subscription and leaves null once the last handler is gone.
                this.viewAdded -= value;
            }
        }
   
		/// <summary>
		/// A view was removed. 
		/// </summary>
		[NonSerialized]       
		protected CbViewID viewRemoved;
        /// <summary>
        /// ViewRemoved shares the CbViewID delegate type with the five ordering and back-image
        /// events below. The same handler can be attached to all of them, but each event keeps its
        /// own separate list.
        /// </summary>
        public event CbViewID ViewRemoved
        {
            add
            {
                this.viewRemoved += value;
            }
            remove
            {
                this.viewRemoved -= value;
            }
        }

		/// <summary>
		/// some views was Moved
		/// </summary>
		[NonSerialized]       
		protected CbViewsMoved viewsMoved;
        /// <summary>
        /// The ViewsMoved subscriber list is kept in viewsMoved, separate from any single-view
        /// event.
        /// </summary>
        public event CbViewsMoved ViewsMoved
        {
            add
            {
                this.viewsMoved += value;
            }
            remove
            {
                this.viewsMoved -= value;
            }
        }

		/// <summary>
		/// views was send to topmost index.
		/// </summary>
		[NonSerialized]       
		protected CbViewID viewTopMost;
        public event CbViewID ViewTopMost
        {
            add
            {
                this.viewTopMost += value;
            }
            remove
            {
                this.viewTopMost -= value;
            }
        }

		/// <summary>
		/// views was send to botmost index.
		/// </summary>
		[NonSerialized]       
		protected CbViewID viewBotMost;
        public event CbViewID ViewBotMost
        {
            add
            {
                this.viewBotMost += value;
            }
            remove
            {
                this.viewBotMost -= value;
            }
        }

		/// <summary>
		/// views was send to topstep index.
		/// </summary>
		[NonSerialized]       
		protected CbViewID viewTopStep;
        public event CbViewID ViewTopStep
        {
            add
            {
                this.viewTopStep += value;
            }
            remove
            {
                this.viewTopStep -= value;
            }
        }

		/// <summary>
		/// views was send to botstep index.
		/// </summary>
		[NonSerialized]       
		protected CbViewID viewBotStep;
        public event CbViewID ViewBotStep
        {
            add
            {
                this.viewBotStep += value;
            }
            remove
            {
                this.viewBotStep -= value;
            }
        }

		/// <summary>
		/// views was Rotated.
		/// </summary>
		[NonSerialized]       
		protected CbViewRotated viewRotated;
        /// <summary>
        /// Subscribers to ViewRotated are stored only in viewRotated, and like every list here they
        /// are lost when the page is serialized.
        /// </summary>
        public event CbViewRotated ViewRotated
        {
            add
            {
                this.viewRotated += value;
            }
            remove
            {
                this.viewRotated -= value;
            }
        }

		/// <summary>
		/// views was Resized.
		/// </summary>
		[NonSerialized]       
		protected CbViewResized viewResized;
        public event CbViewResized ViewResized
        {
            add
            {
                this.viewResized += value;
            }
            remove
            {
                this.viewResized -= value;
            }
        }

		/// <summary>
		/// view was set as back image.
		/// </summary>
		[NonSerialized]       
		protected CbViewID pictureViewSetAsBackImage;
        public event CbViewID PictureViewSetAsBackImage
        {
            add
            {
                this.pictureViewSetAsBackImage += value;
            }
            remove
            {
                this.pictureViewSetAsBackImage -= value;
            }
        }

		/// <summary>
		/// page was cleared.
		/// </summary>
        [NonSerialized]
		protected ESBasic.CbGeneric<int> pageCleared;
        /// <summary>
        /// PageCleared uses the explicit Combine and Remove form again. For delegate fields it is
        /// interchangeable with the += and -= form used in the events above.
        /// </summary>
        public event ESBasic.CbGeneric<int> PageCleared
        {
            add
            {
                this.pageCleared = (ESBasic.CbGeneric<int>)System.Delegate.Combine(this.pageCleared, value);
            }
            remove
            {
                this.pageCleared = (ESBasic.CbGeneric<int>)System.Delegate.Remove(this.pageCleared, value);
            }
        }

		/// <summary>
		/// parameters: page index, view ID, fill color
		/// </summary>
		[NonSerialized]       
		protected ESBasic.CbGeneric<int, string, Color> filledColorChanged;
        /// <summary>
        /// The fill-color, line-color, dash, width, font and content events use generic
        /// three-argument delegates whose type arguments differ only in the last parameter. A
        /// handler has to match that exact last type to be added.
        /// </summary>
        public event ESBasic.CbGeneric<int, string, Color> FilledColorChanged
        {
            add
            {
                this.filledColorChanged = (ESBasic.CbGeneric<int, string, Color>)System.Delegate.Combine(this.filledColorChanged, value);
            }
            remove
            {
                this.filledColorChanged = (ESBasic.CbGeneric<int, string, Color>)System.Delegate.Remove(this.filledColorChanged, value);
            }
        }

		/// <summary>
		/// parameters: page index, view ID, line color
		/// </summary>
        [NonSerialized]
		protected ESBasic.CbGeneric<int, string, Color> lineColorChanged;
        public event ESBasic.CbGeneric<int, string, Color> LineColorChanged
        {
            add
            {
                this.lineColorChanged = (ESBasic.CbGeneric<int, string, Color>)System.Delegate.Combine(this.lineColorChanged, value);
            }
            remove
            {
                this.lineColorChanged = (ESBasic.CbGeneric<int, string, Color>)System.Delegate.Remove(this.lineColorChanged, value);
            }
        }

		/// <summary>
		/// parameters: page index, view ID, line dash
		/// </summary>
		[NonSerialized]       
		protected ESBasic.CbGeneric<int, string, bool> lineDashChanged;
        /// <summary>
        /// A handler for LineDashChanged takes a bool as its last argument, so handlers written for
        /// the Color events cannot be attached here.
        /// </summary>
        public event ESBasic.CbGeneric<int, string, bool> LineDashChanged
        {
            add
            {
                this.lineDashChanged = (ESBasic.CbGeneric<int, string, bool>)System.Delegate.Combine(this.lineDashChanged, value);
            }
            remove
            {
                this.lineDashChanged = (ESBasic.CbGeneric<int, string, bool>)System.Delegate.Remove(this.lineDashChanged, value);
            }
        }

		/// <summary>
		/// parameters: page index, view ID, line width
		/// </summary>
		[NonSerialized]       
		protected ESBasic.CbGeneric<int, string, float> lineWidthChanged;
        public event ESBasic.CbGeneric<int, string, float> LineWidthChanged
        {
            add
            {
                this.lineWidthChanged = (ESBasic.CbGeneric<int, string, float>)System.Delegate.Combine(this.lineWidthChanged, value);
            }
            remove
            {
                this.lineWidthChanged = (ESBasic.CbGeneric<int, string, float>)System.Delegate.Remove(this.lineWidthChanged, value);
            }
        }

		/// <summary>
		/// parameters: page index, view ID, text font
		/// </summary>
		[NonSerialized]       
		protected ESBasic.CbGeneric<int, string, TextFont> textFontChanged;
        public event ESBasic.CbGeneric<int, string, TextFont> TextFontChanged
        {
            add
            {
                this.textFontChanged = (ESBasic.CbGeneric<int, string, TextFont>)System.Delegate.Combine(this.textFontChanged, value);
            }
            remove
            {
                this.textFontChanged = (ESBasic.CbGeneric<int, string, TextFont>)System.Delegate.Remove(this.textFontChanged, value);
            }
        }

		/// <summary>
		/// text content was changed.
		/// parameters: page index, view ID, text content
		/// </summary>
		[NonSerialized]       
		protected ESBasic.CbGeneric<int, string, string> contentChanged;
        /// <summary>
        /// ContentChanged is the last event with its own field, and ClearEventHandler resets that
        /// field together with the rest.
        /// </summary>
        public event ESBasic.CbGeneric<int, string, string> ContentChanged
        {
            add
            {
                this.contentChanged = (ESBasic.CbGeneric<int, string, string>)System.Delegate.Combine(this.contentChanged, value);
            }
            remove
            {
                this.contentChanged = (ESBasic.CbGeneric<int, string, string>)System.Delegate.Remove(this.contentChanged, value);
            }
        }

		/// <summary>
		/// Sets all eighteen delegate fields to null, so every subscriber of every event is
		/// released at once without its own remove call. Any field can be null after this or after
		/// deserialization, so code that invokes a field must check for null first.
		/// </summary>
		public void ClearEventHandler()
		{
			// viewChanged and pageCleared are reset here in the same way as the fields written
			// through += in their accessors, since each event's whole subscriber list lives in its
			// field.
			this.viewChanged = null;
			this.viewAdded = null;  
			this.viewRemoved = null;
			this.viewsMoved = null;
			this.viewTopMost = null;
			this.viewBotMost = null;
			this.viewTopStep = null;
			this.viewBotStep = null;
			this.viewRotated = null;
			this.viewResized = null;
			this.pictureViewSetAsBackImage = null;
			this.pageCleared = null;
			this.filledColorChanged = null;
			this.lineColorChanged = null;
			this.lineDashChanged = null;
			this.lineWidthChanged = null;
			this.textFontChanged = null;
			// contentChanged is the last field declared, so once it is cleared no subscription
			// from any earlier registration remains.
			this.contentChanged = null;
		}


	}
}
