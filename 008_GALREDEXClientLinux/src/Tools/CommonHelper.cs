using System;
using System.IO;

namespace GALREDEX.ClientLinux.Tools
{
    /// <summary>
    /// Finds the client's images (embedded, head and file-type images) and where received files go.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// The image embedded under the client's Resources folder; null when there is none.
        /// </summary>
        public static CPF.Drawing.Bitmap FindAssetsBitmap(string fileName)
        {
            CPF.Drawing.Image image = null;
            CPF.Styling.ResourceManager.GetImage("res://GALREDEX.ClientLinux/Resources/" + fileName, img => image = img);
            return image == null ? null : new CPF.Drawing.Bitmap(image);
        }

        /// <summary>
        /// One of the head images (Head/1.png ... N.png), the same one for the same ID.
        /// </summary>
        public static CPF.Drawing.Image GetUserHead4ID(string userID)
        {
            int count = GlobalResourceManager.HeadPicManger.Count;
            if (count == 0)
                return null;
            int sum = 0;
            foreach (char c in userID ?? "")
                sum += c;
            return GlobalResourceManager.HeadPicManger.Get((sum % count + 1).ToString());
        }

        /// <summary>
        /// The image of a file type (FileIcon/*_ext.png), else that of unknown types.
        /// </summary>
        public static CPF.Drawing.Image GetFileIconBitmap(string fileExtendName)
        {
            string ext = (fileExtendName ?? "").TrimStart('.').ToLower();
            return GlobalResourceManager.FileTypeManger.Get(ext) ?? GlobalResourceManager.FileTypeManger.Get("unknown");
        }

        /// <summary>
        /// Where a received file is saved: the program's Files folder.
        /// </summary>
        public static string GetFilePathToSave(string fileName)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory + "Files/";
            Directory.CreateDirectory(dir);
            return dir + Path.GetFileName(fileName);
        }
    }
}
