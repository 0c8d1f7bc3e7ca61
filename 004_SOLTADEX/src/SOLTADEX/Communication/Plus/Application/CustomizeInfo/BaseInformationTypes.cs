using System.Reflection;

namespace SOLTADEX.Communication.Plus.Application.CustomizeInfo
{
	/// <summary>
	/// A set of information-type codes, one public int property per type. A handler takes a type when the set
	/// holds it. A set whose codes carry no values gets them from a start key: the codes still 0 are numbered
	/// startKey + 1, startKey + 2, ... in declaration order, the same on server and client.
	/// </summary>
	public abstract class BaseInformationTypes
	{
		protected BaseInformationTypes()
		{
		}

		protected BaseInformationTypes(int startKey)
		{
			int next = startKey;
			foreach (PropertyInfo pi in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (pi.PropertyType == typeof(int) && pi.CanWrite && (int)pi.GetValue(this, null) == 0)
				{
					pi.SetValue(this, ++next, null);
				}
			}
		}

		public bool Contains(int informationType)
		{
			foreach (PropertyInfo pi in this.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (pi.PropertyType == typeof(int) && (int)pi.GetValue(this, null) == informationType)
				{
					return true;
				}
			}
			return false;
		}
	}
}
