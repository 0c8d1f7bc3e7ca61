using System.Reflection;

namespace SOLTADEX.Communication.Plus.Application.CustomizeInfo
{
	/// <summary>
	/// A catalogue of information types, one public int property per type; Contains tells whether a
	/// type is one of this catalogue's current codes.
	/// </summary>
	public abstract class BaseInformationTypes
	{
		public bool Contains(int informationType)
		{
			foreach (PropertyInfo pi in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (pi.PropertyType == typeof(int) && pi.CanRead && (int)pi.GetValue(this, null) == informationType)
				{
					return true;
				}
			}
			return false;
		}
	}
}
