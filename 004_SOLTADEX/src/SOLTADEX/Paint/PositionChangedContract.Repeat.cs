/*
 * Reports either a position during an edit or the end of that edit, using one message type for
 * both.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// Position改变。
	/// </summary>
	public class PositionChangedContract
	{
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="pos">位置。</param>
		public PositionChangedContract(System.Drawing.Point? pos) 
		{
			// A null point marks the edit as finished: Closed becomes true and Position keeps its
			// default of (0,0); otherwise the point is stored and Closed stays false.
			this.closed = !pos.HasValue;
            if (pos.HasValue)
            {
                this.pos = pos.Value;
            }
        }
		
		private System.Drawing.Point pos ;    
		
		/// <summary>
		/// 位置。
		/// </summary>
		public System.Drawing.Point Position
		{                                                   
			get{ return pos;  }
			set{ pos = value; }
		}

		private bool closed =false;    
		
		/// <summary>
		/// 指明当前的编辑操作是否已完成。
		/// 当该值为真时，pos将无效。
		/// </summary>
		public bool Closed
		{                                                   
			get{ return closed;  }
			set{ closed = value; }
		}
	}
}
