using System;
using CameraCapture;

namespace MediaFormats
{
	/// <summary>
	/// Media subtype of each camera image type: the FOURCC subtypes (FOURCC-0000-0010-8000-00AA00389B71) and
	/// the RGB24 subtype.
	/// </summary>
	internal static class ImageTypeConverter
	{
		public static readonly Guid SubTypeOne = new Guid("30323449-0000-0010-8000-00AA00389B71");
		public static readonly Guid SubTypeTwo = new Guid("47504A4D-0000-0010-8000-00AA00389B71");
		public static readonly Guid SubTypeThree = new Guid("E436EB7D-524F-11CE-9F53-0020AF0BA770");
		public static readonly Guid SubTypeNine = new Guid("32595559-0000-0010-8000-00AA00389B71");

		/// <summary>
		/// Guid.Empty for a type that is not usable.
		/// </summary>
		public static Guid ToImageType(CameraImageType imageType)
		{
			switch (imageType)
			{
				case CameraImageType.I420: return SubTypeOne;
				case CameraImageType.MJPG: return SubTypeTwo;
				case CameraImageType.RGB24: return SubTypeThree;
				case CameraImageType.YUY2: return SubTypeNine;
				default: return Guid.Empty;
			}
		}
	}
}

namespace GuidNames
{
	/// <summary>
	/// Names of the media subtypes cameras report.
	/// </summary>
	internal static class GuidNameResolver
	{
		public static string NameFromGuid(Guid subType)
		{
			if (subType == MediaFormats.ImageTypeConverter.SubTypeOne)
			{
				return "I420";
			}
			if (subType == MediaFormats.ImageTypeConverter.SubTypeTwo)
			{
				return "MJPG";
			}
			if (subType == MediaFormats.ImageTypeConverter.SubTypeThree)
			{
				return "RGB24";
			}
			if (subType == MediaFormats.ImageTypeConverter.SubTypeNine)
			{
				return "YUY2";
			}
			return subType.ToString();
		}
	}
}
