/*
 * Wraps CoursewareTransferParameters in a file-transfer comment made of a resource-defined prefix
 * followed by the parameters' base64 form, and unwraps it again. BuildComment and Parse are
 * inverses.
 */
using System;
using System.Runtime.CompilerServices;
using Resources;

namespace SOLTADEX.CoursewareTransfer
{
    public static class Comment4CoursewareTransfer
    {
        private static string Prefix
        {
            get { return ResourceStringDecoder.DecodeResourceString(20974); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CoursewareTransferParameters Parse(string comment)
        {
            CoursewareTransferParameters ret = null;
            // A null comment or one lacking the prefix yields null, which RequestHandler treats as
            // no courseware transfer. Text after the prefix that is not valid base64 throws
            // instead.
            if (comment != null && comment.StartsWith(Prefix))
            {
                ret = CoursewareTransferParameters.Deserialize(comment.Substring(Prefix.Length));
            }

            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string BuildComment(string fileRelativePath, string serverRelativeDir)
        {
            CoursewareTransferParameters model = new CoursewareTransferParameters { FileRelativePath = fileRelativePath, ServerRelativeDirPath = serverRelativeDir };
            string base64 = model.Serialize();
            return Prefix + base64;
        }
    }
}
