/*
 * Keeps a list of uploaded file entries, each with a name, upload time and size, and turns the
 * whole list into a Base64 string and back through the PropertySerialization serializer; the text
 * from Serialize is what Deserialize expects.
 */
using System;
using System.Collections.Generic;

namespace SOLTADEX.Contracts
{
    public class CoursewareItem
    {
        public string FileName { get; set; }

        public DateTime UploadTime { get; set; }

        public int Size { get; set; }

    }

    public class Coursewares
    {
        private IList<CoursewareItem> items;

        public Coursewares(List<CoursewareItem> list)
        {
            this.items = list;

        }

        public IList<CoursewareItem> Items
        {
            get { return this.items; }
            set { this.items = value; }
        }

        /// <summary>
        /// Compares names with exact, case-sensitive string equality, and a null item list gives
        /// false rather than an exception.
        /// </summary>
        public bool Contains(string fileName)
        {
            if (Items == null)
            {
                return false;
            }
            else
            {
                foreach (var item in Items)
                {
                    if (item.FileName == fileName)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string Serialize()
        {
            byte[] buf = PropertySerialization.Serializer.GetInstance().Serialize<Coursewares>(this);
            return Convert.ToBase64String(buf);
        }

        public static Coursewares Deserialize(string base64)
        {
            // Throws FormatException when the text is not valid Base64, before the serializer is
            // ever reached.
            byte[] buf = Convert.FromBase64String(base64);
            return PropertySerialization.Serializer.GetInstance().Deserialize<Coursewares>(buf, 0);
        }

    }
}
