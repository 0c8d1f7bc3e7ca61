/*
 * Carries a rotation of one item: the page number and item id pick the item, and a RotateAngle
 * value describes the turn. It is serializable and filled through properties after the empty
 * constructor.
 */
using System;

namespace SOLTADEX.Paint
{
	/// <summary>
    /// 旋转操作。
	/// </summary>
	[System.Serializable]
	public class RotateContract
	{
		public RotateContract(int pageID, string viewID, RotateAngle angle)
		{
			this.PageID = pageID;
			this.ViewID = viewID;
			this.RotateAngle = angle;
		}

		/// <summary>
        /// 构造函数。
		/// </summary>
		public RotateContract() 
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
		/// 发生旋转的view ID。
		/// </summary>
		public string ViewID                                      // View Id
		{                                                      
			get{ return viewID;  }
			set{ viewID = value; }
		}

		/// <summary>
		/// Has no initializer, so it holds the type's default value until set.
		/// </summary>
		private RotateAngle rotateAngle;    
		
		/// <summary>
        /// 旋转角度的描述。
		/// </summary>
		public RotateAngle RotateAngle
		{                                                   
			get{ return rotateAngle;  }
			set{ rotateAngle = value; }
		}
		
	}
}
