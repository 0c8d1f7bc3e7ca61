// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace ESBasic.Helpers
{
	public enum XmlPropertyPosition
	{
		Attribute = 0,
		ChildNode
	}

	/// <summary>
	/// Values kept on XML nodes, either as attributes or as child elements, and objects written to and read from
	/// a node property by property (public read-write properties; lists as "Item" children; nested objects as child elements).
	/// </summary>
	public static class XmlHelper
	{
		private const string ItemNodeName = "Item";

		public static XmlNode GetChildNode(XmlNode parent, string childName)
		{
			if (parent == null)
			{
				return null;
			}
			foreach (XmlNode child in parent.ChildNodes)
			{
				if (child.Name == childName)
				{
					return child;
				}
			}
			return null;
		}

		public static void SetPropertyValue(XmlNode node, string propertyName, string propertyValue, XmlPropertyPosition position)
		{
			XmlDocument doc = node.OwnerDocument ?? (XmlDocument)node;
			if (position == XmlPropertyPosition.Attribute)
			{
				XmlAttribute attr = doc.CreateAttribute(propertyName);
				attr.Value = propertyValue ?? string.Empty;
				node.Attributes.SetNamedItem(attr);
				return;
			}
			XmlNode child = GetChildNode(node, propertyName);
			if (child == null)
			{
				child = doc.CreateElement(propertyName);
				node.AppendChild(child);
			}
			child.InnerText = propertyValue ?? string.Empty;
		}

		/// <summary>
		/// The attribute's value, else the child element's text, else null.
		/// </summary>
		public static string GetPropertyValue(XmlNode node, string propertyName)
		{
			if (node == null)
			{
				return null;
			}
			XmlAttribute attr = node.Attributes == null ? null : node.Attributes[propertyName];
			if (attr != null)
			{
				return attr.Value;
			}
			XmlNode child = GetChildNode(node, propertyName);
			return child == null ? null : child.InnerText;
		}

		public static void FillObjectNode(XmlNode node, object obj)
		{
			if (obj == null)
			{
				return;
			}
			XmlDocument doc = node.OwnerDocument;
			foreach (PropertyInfo pro in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!pro.CanRead || !pro.CanWrite || pro.GetIndexParameters().Length > 0)
				{
					continue;
				}
				object val = pro.GetValue(obj, null);
				if (val == null)
				{
					continue;
				}
				XmlNode child = doc.CreateElement(pro.Name);
				WriteValue(doc, child, val);
				node.AppendChild(child);
			}
		}

		public static void ConfigObject(XmlNode node, object obj)
		{
			foreach (PropertyInfo pro in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (!pro.CanRead || !pro.CanWrite || pro.GetIndexParameters().Length > 0)
				{
					continue;
				}
				XmlNode child = GetChildNode(node, pro.Name);
				if (child != null)
				{
					pro.SetValue(obj, ReadValue(child, pro.PropertyType), null);
				}
				else if (node.Attributes != null && node.Attributes[pro.Name] != null && IsSimple(pro.PropertyType))
				{
					pro.SetValue(obj, ParseSimple(node.Attributes[pro.Name].Value, pro.PropertyType), null);
				}
			}
		}

		private static void WriteValue(XmlDocument doc, XmlNode node, object val)
		{
			Type type = val.GetType();
			if (val is byte[])
			{
				node.InnerText = Convert.ToBase64String((byte[])val);
			}
			else if (IsSimple(type))
			{
				node.InnerText = Convert.ToString(val, CultureInfo.InvariantCulture);
			}
			else if (val is IList)
			{
				foreach (object item in (IList)val)
				{
					XmlNode itemNode = doc.CreateElement(ItemNodeName);
					if (item != null)
					{
						WriteValue(doc, itemNode, item);
					}
					node.AppendChild(itemNode);
				}
			}
			else
			{
				FillObjectNode(node, val);
			}
		}

		private static object ReadValue(XmlNode node, Type type)
		{
			if (type == typeof(byte[]))
			{
				return Convert.FromBase64String(node.InnerText);
			}
			if (IsSimple(type))
			{
				return ParseSimple(node.InnerText, type);
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				Type itemType = type.IsArray ? type.GetElementType() : (type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object));
				ArrayList items = new ArrayList();
				foreach (XmlNode itemNode in node.ChildNodes)
				{
					if (itemNode.Name == ItemNodeName)
					{
						items.Add(itemNode.HasChildNodes || IsSimple(itemType) ? ReadValue(itemNode, itemType) : null);
					}
				}
				if (type.IsArray)
				{
					return items.ToArray(itemType);
				}
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in items)
				{
					list.Add(item);
				}
				return list;
			}
			object obj = Activator.CreateInstance(type);
			ConfigObject(node, obj);
			return obj;
		}

		private static bool IsSimple(Type type)
		{
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(TimeSpan);
		}

		private static object ParseSimple(string text, Type type)
		{
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			if (t == typeof(string))
			{
				return text;
			}
			if (t.IsEnum)
			{
				return Enum.Parse(t, text);
			}
			if (t == typeof(Guid))
			{
				return Guid.Parse(text);
			}
			if (t == typeof(TimeSpan))
			{
				return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			}
			return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
		}
	}
}
