/*
 * Carries a changed tag as a text value plus a whole-number tag type; the type defaults to 0 and
 * the tag to null until set.
 */
namespace SOLTADEX.Paint
{
	/// <summary>
	/// 标记改变。
	/// </summary>
	public class TagChangedContract
	{
		public TagChangedContract(int tagType, string tag)
		{
			this.TagType = tagType;
			this.Tag = tag;
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		public TagChangedContract() 
		{}
		
		private int tagType;    
		
		/// <summary>
		/// 标记类型。
		/// </summary>
		public int TagType
		{                                                   
			get{ return tagType;  }
			set{ tagType = value; }
		}
		
		private string tag =null;
		
		/// <summary>
		/// 标记。
		/// </summary>
		public string Tag{
			get
			{return tag;}
			set
			{tag =value;}
		}
	}
}
