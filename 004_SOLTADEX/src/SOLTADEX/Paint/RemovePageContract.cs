/*
 * Asks for a whole page to be removed, naming it only by its page number, which defaults to 0 if
 * never set.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 通知当前domains，删除本paint。
	/// </summary>
	public class RemovePageContract
	{
		public RemovePageContract(int pageID)
		{
			this.PageID = pageID;
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public RemovePageContract() 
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
	}
}
