/*
 * Sets the line width of one item, picked by page number and item id; all three values are plain
 * properties filled after construction.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 修改线条宽度。
	/// </summary>
	public class ChangeLineWidthContract
	{
		public ChangeLineWidthContract(int pageID, string viewID, float lineWidth)
		{
			this.PageID = pageID;
			this.ViewID = viewID;
			this.LineWidth = lineWidth;
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public ChangeLineWidthContract() 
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
		/// A float, so widths need not be whole numbers; it defaults to 0 and no range is checked,
		/// so zero or negative widths pass through unchanged.
		/// </summary>
		private float lineWidth = 0;    
		
		/// <summary>
		/// 线条宽度。
		/// </summary>
		public float LineWidth
		{                                                      
			get{ return lineWidth;  }
			set{ lineWidth = value; }
		}

	}
}
