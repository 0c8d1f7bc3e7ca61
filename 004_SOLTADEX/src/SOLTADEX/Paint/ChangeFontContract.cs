/*
 * Carries a font change for one text item: the page number, the item's id and a TextFont value,
 * each held in a field behind a plain property; the class is marked serializable.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 更改文本字体。
	/// </summary>
	[System.Serializable]
	public class ChangeFontContract
	{
		public ChangeFontContract(int pageID, string viewID, TextFont font)
		{
			this.PageID = pageID;
			this.ViewID = viewID;
			this.Font = font;
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public ChangeFontContract() 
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
		/// Starts as null, so a receiver that reads Font before it is set gets null.
		/// </summary>
		private TextFont font = null;    
		
		/// <summary>
		/// 字体。
		/// </summary>
		public TextFont Font
		{                                                   
			get{ return font;  }
			set{ font = value; }
		}
	}
}
