/*
 * Wraps a CoursewareTransferParameters in a text comment and unwraps it again. BuildComment puts
 * an embedded marker string read through ResourceCipher in front of the Base64 serialization.
 * Parse accepts only comments that start with that same marker and strips it before deserializing.
 */
using System;

namespace SOLTADEX.CoursewareTransfer
{
    public static class Comment4CoursewareTransfer
    {
        public static CoursewareTransferParameters Parse(string comment)
        {
            // A null comment, or one without the marker, returns null instead of being parsed.
            if(comment == null || !comment.StartsWith(Localization.ResourceCipher.ReadEmbeddedString(20974)))
                return null;
            return CoursewareTransferParameters.Deserialize(comment.Substring(Localization.ResourceCipher.ReadEmbeddedString(20974).Length));
        }
        
        public static string BuildComment(string fileRelativePath, string serverRelativeDir)
        {
            CoursewareTransferParameters para = new CoursewareTransferParameters { FileRelativePath = fileRelativePath,
                                                                          ServerRelativeDirPath = serverRelativeDir };
            string base64 = para.Serialize();
            return Localization.ResourceCipher.ReadEmbeddedString(20974) + base64;
        }

    }
}
