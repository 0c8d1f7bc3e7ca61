// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Security.Cryptography;
using System.Text;

namespace ESBasic.Security
{
	public static class SecurityHelper
	{
		/// <summary>
		/// The MD5 of the text's UTF-8 bytes as 32 upper-case hex digits.
		/// </summary>
		public static string MD5String(string source)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(source ?? string.Empty)));
		}

		/// <summary>
		/// The MD5 of the text's UTF-8 bytes as 32 lower-case hex digits.
		/// </summary>
		public static string MD5String2(string source)
		{
			return MD5String(source).ToLowerInvariant();
		}
	}
}

namespace ESBasic.Serialization
{
	/// <summary>
	/// Marks a property that the compact serializers leave out.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public class NotSerializedCompactlyAttribute : Attribute
	{
	}
}

namespace ESBasic.Widget
{
	/// <summary>
	/// A pager: its page count, the current page and the events raised when either changes.
	/// </summary>
	public interface IPageController
	{
		event CbGeneric CurrentPageIndexChanged;

		event CbGeneric PageCountChanged;

		int PageCount { get; }

		int CurrentPageIndex { get; set; }
	}
}
