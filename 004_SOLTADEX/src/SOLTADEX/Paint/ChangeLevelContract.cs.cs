/*
 * Names one item on one page by page number and item id and holds nothing else, so only the type
 * of this message says what is to be done to that item.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 改变一个view的层。
	/// </summary>
	public class ChangeLevelContract
	{
		/// <summary>
		/// 构造函数。
		/// </summary>
		public ChangeLevelContract() 
		{}
		
		private int pageID;    
		
		/// <summary>
		/// Page ID。
		/// </summary>
		public int PageID                                      // Page ID
		{                                                   
			get{ return pageID;  }
			set{ pageID = value; }
		}
		
		private string viewID = null;    
		
		/// <summary>
		/// view ID。
		/// </summary>
		public string ViewID                                      // View Id
		{                                                      
			get{ return viewID;  }
			set{ viewID = value; }
		}

	}
}
