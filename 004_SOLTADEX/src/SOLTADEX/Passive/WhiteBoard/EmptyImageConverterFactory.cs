/*
 * Stands in for a missing factory: it supports no extension, creates no converter, and returns
 * null rather than an empty list of file types.
 */
using System.Collections.Generic;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// 空的图片转换器工厂，在未提供转换器工厂时使用
    /// </summary>
	public class EmptyImageConverterFactory : IImageConverterFactory
	{
        #region 接口实现
		public IImageConverter CreateImageConverter(string extendName)
		{
			return null;
		}
		public bool Support(string extendName)
		{
			return false;
		}
		public List<string> GetSupportedFileTypes()
		{
			return null;
		}
		#endregion
	}
}
