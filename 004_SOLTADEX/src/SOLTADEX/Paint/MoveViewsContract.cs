/*
 * Moves a set of items on one page by the same offset, carrying the page number, a list of item
 * ids and the X and Y shifts. It can be built empty and filled through properties, or in one step
 * with the four-argument constructor.
 */
using System.Collections.Generic;

namespace SOLTADEX.Paint
{
	/// <summary>
	/// 用于描述移动Views的Contract。
	/// </summary>
	public class MoveViewsContract
	{
		/// <summary>
		/// 构造函数。
		/// </summary>
		public MoveViewsContract() 
		{}
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="_pageID">PageID；</param>
        /// <param name="_views">Views；</param>
        /// <param name="_deltX">X坐标轴偏移量；</param>
        /// <param name="_deltY">Y坐标轴偏移量；</param>
		public MoveViewsContract(int _pageID,List<string> _views,int _deltX,int _deltY) 
		{
			this.pageID = _pageID;
			// Keeps the caller's list object itself, not a copy, so later changes to that list
			// show up in this message.
			this.views = _views;
			this.deltX = _deltX;
			this.deltY = _deltY;
		}
		
		private int pageID;    
		
		/// <summary>
		/// PageID。
		/// </summary>
		public int PageID                                      // Page ID
		{                                                   
			get{ return pageID;  }
			set{ pageID = value; }
		}
		
		/// <summary>
		/// Null after the parameterless constructor; an empty list names no items to move.
		/// </summary>
		private List<string> views = null;    
		
		/// <summary>
		/// Views。
		/// </summary>
		public List<string> Views                                      // View ID list
		{                                                      
			get{ return views;  }
			set{ views = value; }
		}

		/// <summary>
		/// Whole numbers that may be negative; for example DeltX -5 and DeltY 10 shift every listed
		/// item by -5 on X and +10 on Y.
		/// </summary>
		private int deltX;    
		
		/// <summary>
		/// X坐标轴的偏移量。
		/// </summary>
		public int DeltX                                      // Delt x
		{                                                   
			get{ return deltX;  }
			set{ deltX = value; }
		}

		private int deltY;    
		
		/// <summary>
		/// Y坐标轴的偏移量。
		/// </summary>
		public int DeltY                                      // Delt y
		{                                                   
			get{ return deltY;  }
			set{ deltY = value; }
		}
	}
}
