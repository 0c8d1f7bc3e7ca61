/*
 * Joins an id and a media type value into "id#n", for example "mic1#2", and cuts such labels back
 * to the id.
 */
using System;
using ESBasic.ObjectManagement.Managers;

namespace AudioDevices
{
    internal static class DeviceKeyHelper
    {
        public static string FormatDeviceLabel(string id, SOLTADEX.MultimediaDeviceType mediaType)
        {
            return string.Format("{0}#{1}", id, (int)mediaType);
        }

        public static string TrimAfterHash(string id)
        {
            // Cutting at the last '#' keeps an id that itself contains '#' whole.
            int index = id.LastIndexOf('#');
            return id.Substring(0, index);
        }
    }
}
