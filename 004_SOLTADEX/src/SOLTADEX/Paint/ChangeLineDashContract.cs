/*
 * Switches one item's line between dashed and solid: the page number and item id pick the item,
 * and IsDash gives the new style.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 更改线条为虚线。
	/// </summary>
	public class ChangeLineDashContract
	{
		public ChangeLineDashContract(int pageID, string viewID, bool isDash)
		{
			this.PageID = pageID;
			this.ViewID = viewID;
			this.IsDash = isDash;
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public ChangeLineDashContract() 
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
		/// View ID。
		/// </summary>
		public string ViewID                                      // View Id
		{                                                      
			get{ return viewID;  }
			set{ viewID = value; }
		}

		/// <summary>
		/// Defaults to false, so a message whose flag is never set asks for a solid line.
		/// </summary>
		private bool isDash = false;    
		
		/// <summary>
		/// 是否为虚线。
		/// </summary>
		public bool IsDash
		{                                                      
			get{ return isDash;  }
			set{ isDash = value; }
		}

	}
}
