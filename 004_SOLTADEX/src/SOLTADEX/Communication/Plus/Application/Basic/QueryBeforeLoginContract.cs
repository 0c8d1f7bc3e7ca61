/*
 * Carries an integer query type and string content. The backing fields are hidden from the
 * debugger, so only the properties appear there, and CS1591 missing-documentation warnings are
 * disabled.
 */
using System.Diagnostics;

#pragma warning disable CS1591

namespace SOLTADEX.Communication.Plus.Application.Basic
{

	public class QueryBeforeLoginContract
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int queryType;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string content;

		public int QueryType
		{
			get
			{
				return queryType;
			}
			set
			{
				queryType = value;
			}
		}

		public string Content
		{
			get
			{
				return content;
			}
			set
			{
				content = value;
			}
		}
	}
}
