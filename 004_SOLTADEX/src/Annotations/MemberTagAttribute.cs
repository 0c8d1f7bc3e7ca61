using System;
namespace Annotations
{
	/// <summary>
	/// Marker only: it carries no data and may be placed on fields and properties.
	/// </summary>
	[System.AttributeUsage(AttributeTargets.Field|AttributeTargets.Property)]
	class MemberTagAttribute: System.Attribute
	{
	}
}
