/*
 * Carries a resize on one page as a page number, an IResizeAction describing the resize and the
 * end point of the drag; the class is marked serializable.
 */
using System;
using System.Drawing;

namespace SOLTADEX.Paint
{
	/// <summary>
	/// 缩放view。
	/// </summary>
	[System.Serializable]
	public class ResizeViewContract
	{
		public ResizeViewContract(int pageID, IResizeAction action, Point endPt)
		{
			this.PageID = pageID;
			this.Action = action;
			this.EndPt = endPt;
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public ResizeViewContract() 
		{}
		
		private int pageID;    
		
		/// <summary>
		/// Page ID
		/// </summary>
		public int PageID                                      // Page ID
		{                                                   
			get{ return pageID;  }
			set{ pageID = value; }
		}
		
		/// <summary>
		/// Typed as the interface, so any IResizeAction implementation can be carried; it is null
		/// until set.
		/// </summary>
		private IResizeAction action;    
		
		/// <summary>
		/// 具体缩放动作的描述。
		/// </summary>
		public IResizeAction Action
		{                                                      
			get{ return action;  }
			set{ action = value; }
		}

		private Point endPt;    

        /// <summary>
        /// 缩放操作的屏幕终点。
        /// </summary>
		public Point EndPt
		{                                                   
			get{ return endPt;  }
			set{ endPt = value; }
		}
		
	}
}
