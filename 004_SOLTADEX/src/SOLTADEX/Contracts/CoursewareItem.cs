/*
 * Describes one courseware file by its name, upload time and size. One constructor leaves all
 * three unset and the other sets all three.
 */
using System;

namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 课件项。
    /// </summary>
    public class CoursewareItem
    {
       /// <summary>
       /// Leaves FileName null, UploadTime at DateTime.MinValue and Size at zero.
       /// </summary>
       public CoursewareItem()
       {
       }

       public CoursewareItem(string fileName, DateTime uploadTime, int size)
       {
           this.FileName = fileName;
           this.UploadTime = uploadTime;
           this.Size = size;
       }

       public string FileName { get; set; }
       public DateTime UploadTime { get; set; }
       public int Size { get; set; }
    }
}
