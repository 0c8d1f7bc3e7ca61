/*
 * Holds the two messages used to fetch a board: a request that names a group ID, and a
 * serializable reply that pairs a group ID with the Work describing the board.
 * UserInfo.HandleInformation reads the reply and routes it by its GroupID.
 */
using System;

namespace SOLTADEX.Paint
{
    // ---- Response Contract ----
    /// <summary>
    /// 回应工作（白板）。
    /// </summary>
	[Serializable]
	public class ResponseWorkContract
	{
        /// <summary>
        /// 构造函数。
        /// </summary>
		public ResponseWorkContract() {}
		
		/// <summary>
		/// A reply with a null GroupID is routed only when exactly one board is registered.
		/// </summary>
		private string groupID = null;
		/// <summary>
		/// GroupID
		/// </summary>
		public string GroupID
		{
			get{ return groupID;}
			set{ groupID = value;}
		}
		
		private Work work;
		/// <summary>
		/// 工作的描述。
		/// </summary>
		public Work Work
		{
			get{return work;}
			set{work = value;}
		}
	}

    // ---- RequestWork ------
    /// <summary>
    /// 请求加入。
    /// </summary>
    public class RequestWorkContract
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public RequestWorkContract() { }

        private string groupID = null;
		/// <summary>
        /// Group ID。
		/// </summary>
        public string GroupID
        {
            get { return groupID; }
            set { groupID = value; }
        }
    }
}
