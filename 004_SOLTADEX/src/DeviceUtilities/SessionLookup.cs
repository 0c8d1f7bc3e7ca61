using System;
using System.Runtime.CompilerServices;
using static Resources.ResourceStringDecoder;
namespace DeviceUtilities {
internal static class SessionLookup {
[MethodImpl(MethodImplOptions.NoInlining)]
public static string FormatDeviceMessage(string deviceId,SOLTADEX.MultimediaDeviceType deviceType) {
return string.Format(DecodeResourceString(6226),deviceId,((int)deviceType));
}
[MethodImpl(MethodImplOptions.NoInlining)]
public static string RemoveLastHashSuffix(string id) {
var hashIndex=id.LastIndexOf('#');
// With no '#' the index is -1 and Substring throws, so the id must contain one.
return id.Substring(0,hashIndex);
}
}
}
