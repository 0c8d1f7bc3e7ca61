/*
 * Carries a text change for one item on a whiteboard page: the page number, the item's id and the
 * new text, each held in a plain get/set property filled after the parameterless constructor.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 向白板服务器发送：更改文本的内容。
	/// </summary>
	public class ChangeContentContract
	{
		public ChangeContentContract(int pageID, string viewID, string content)
		{
			this.PageID = pageID;
			this.ViewID = viewID;
			this.Content = content;
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public ChangeContentContract() 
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
		/// 变化的View ID。
		/// </summary>
		public string ViewID                                      // View Id
		{                                                      
			get{ return viewID;  }
			set{ viewID = value; }
		}

		/// <summary>
		/// Starts as null and nothing here checks it, so a null or empty text is passed along as
		/// is.
		/// </summary>
		private string content = null;    
		
		/// <summary>
		/// 表示内容的字符串。
		/// </summary>
		public string Content
		{                                                   
			get{ return content;  }
			set{ content = value; }
		}
	}
}
