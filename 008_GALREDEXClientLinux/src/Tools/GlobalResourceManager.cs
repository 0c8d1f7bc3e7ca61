/*
 * Loads shared images once, from folders under the application base directory, into static
 * collections. Head pictures are keyed by number, file-type icons by the text after the last
 * underscore, and emotions by their sorted position. It also loads the 64.png asset. Initialize
 * must run before anything reads these fields, because they stay null until then.
 * DirectoryInfo.GetFiles throws if the Head, FileIcon or Emotion folder does not exist.
 */
using System;
using System.Collections.Generic;
using SOLTADEX.Passive;
using ESBasic.ObjectManagement.Managers;
using CPF.Drawing;
using System.IO;
using System.Linq;

namespace GALREDEX.ClientLinux.Tools
{
    public class GlobalResourceManager
    {
        public static ObjectManager<string, CPF.Drawing.Image> HeadPicManger;
        public static ObjectManager<string, CPF.Drawing.Image> FileTypeManger;
        public static Dictionary<int, object> EmotionDictionary;
        public static CPF.Drawing.Bitmap Icon64;

        public static void Initialize()
        {
            HeadPicManger = new ObjectManager<string, CPF.Drawing.Image>();
            FileTypeManger = new ObjectManager<string, CPF.Drawing.Image>();
            EmotionDictionary = new Dictionary<int, object>();

            DirectoryInfo directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "Head/");
            FileInfo[] fileArray = directory.GetFiles("*.png");
            CPF.Drawing.Image image1 = null;


            // The count of png files only limits the loop, and names are built as 1.png, 2.png and
            // so on. With three files named 1, 2 and 5, keys "1" and "2" load, 3.png is missing
            // and skipped, and 5.png is never tried.
            for (int i = 0; i < fileArray.Length; i++)
            {
                string fileName = AppDomain.CurrentDomain.BaseDirectory + string.Format("Head/{0}.png", i + 1);

                if (File.Exists(fileName))
                {
                    HeadPicManger.Add((i + 1).ToString(), CPF.Drawing.Image.FromFile(fileName));
                }
            }

            string dic = AppDomain.CurrentDomain.BaseDirectory + "FileIcon/";
            DirectoryInfo fileIconDirectory = new DirectoryInfo(dic);

            FileInfo[] fileIconArray = fileIconDirectory.GetFiles("*.png");
            for (int i = 0; i < fileIconArray.Length; i++)
            {
                string fileIconName = fileIconArray[i].ToString();

                if (File.Exists(fileIconName))
                {
                    CPF.Drawing.Image image = CPF.Drawing.Image.FromFile(fileIconName);

                    string localFileName = fileIconArray[i].Name;
                    // For "icon_pdf.png" index is 4 and index1 is 8, so the key is "pdf". A name
                    // with no underscore gives index -1, and the key is the whole name before the
                    // extension.
                    int index = localFileName.LastIndexOf("_");
                    int index1 = localFileName.LastIndexOf(".");
                    string fileNameStr = fileIconArray[i].Name.Substring(index + 1, index1 - index - 1);

                    FileTypeManger.Add(fileNameStr, image);
                }
            }

            string dic1 = AppDomain.CurrentDomain.BaseDirectory + "Emotion/";
            DirectoryInfo fileEmotionDirectory = new DirectoryInfo(dic1);
            FileInfo[] fileEmotionArray = fileEmotionDirectory.GetFiles("*.png");
            List<FileInfo> list = new List<FileInfo>(fileEmotionArray);
            // Sorting by name fixes which file gets each key, starting from 0. Ordering is by
            // string, so "10.png" comes before "2.png".
            list = list.OrderBy(x => x.Name).ToList();

            for (int i = 0; i < list.Count; i++)
            {
                string fileEmotionName = list[i].ToString();

                if (File.Exists(fileEmotionName))
                {
                    EmotionDictionary.Add(i, CPF.Drawing.Image.FromFile(fileEmotionName));
                }
            }

            Icon64= CommonHelper.FindAssetsBitmap("64.png");
        }
    }
}
