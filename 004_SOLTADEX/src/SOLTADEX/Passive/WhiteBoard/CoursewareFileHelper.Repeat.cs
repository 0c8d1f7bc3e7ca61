/*
 * Reports whether a file name, once lowercased, ends with any of four suffixes read from embedded
 * strings.
 */
#pragma warning disable 109
using System.Runtime.CompilerServices;

namespace SOLTADEX.Passive.WhiteBoard;

public static class CoursewareFileHelper
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsImage(string fileName)
    {
        // Lowercasing makes the suffix match case-insensitive; a null name throws here.
        var lowerName = fileName.ToLower();
        if (!lowerName.EndsWith(Localization.ResourceCipher.ReadEmbeddedString(12002)) && !lowerName.EndsWith(Localization.ResourceCipher.ReadEmbeddedString(12016)) && !lowerName.EndsWith(Localization.ResourceCipher.ReadEmbeddedString(12028)) && !lowerName.EndsWith(Localization.ResourceCipher.ReadEmbeddedString(11990)))
        {
            // Reached only when no suffix matches.
            return false;
        }
        return true;
    }
}
#pragma warning restore 109
