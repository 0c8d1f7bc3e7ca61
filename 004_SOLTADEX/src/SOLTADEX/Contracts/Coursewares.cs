/*
 * Holds a list of courseware items, tells whether a file name is present, and converts the whole
 * collection to a Base64 string and back. Serialize passes this object to the
 * PropertySerialization Serializer singleton and Base64-encodes the resulting bytes. Deserialize
 * decodes the Base64 and hands the bytes back to the same serializer. Contains walks Items in
 * order.
 */
using System;
using System.Collections.Generic;
using PropertySerialization;

namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 课件集合。
    /// </summary>
    public class Coursewares
    {
        /// <summary>
        /// An empty list, which the server's work manager fills from the room's folder.
        /// </summary>
        public Coursewares() : this(new List<CoursewareItem>())
        {
        }

        public Coursewares(List<CoursewareItem> list)
        {
            this.Items = new List<CoursewareItem>();
            // Stores the caller's list itself, not a copy, so later changes to that list show up
            // in Items. A null argument leaves Items null.
            this.Items = list;
        }
        /// <summary>
        /// 课件列表。
        /// </summary>
        public IList<CoursewareItem> Items { get; set; }

        /// <summary>
        /// 是否包含指定文件名的课件？
        /// </summary>
        public bool Contains(string fileName)
        {
            // Items can be null through the setter or a null constructor argument; in that case
            // the method returns false instead of throwing.
            if (this.Items == null)
            {
                return false;
            }

            foreach (var item in this.Items)
            {
                // Uses ordinal, case-sensitive equality and returns at the first match, so
                // duplicate names don't matter. A null fileName matches only an item whose
                // FileName is null.
                if (item.FileName == fileName)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Base64序列化字符串。
        /// </summary>
        public string Serialize()
        {
            byte[] bs = Serializer.GetInstance().Serialize<Coursewares>(this);

            return Convert.ToBase64String(bs);
        }

        /// <summary>
        /// 从Base64反序列化。
        /// </summary>
        public static Coursewares Deserialize(string base64)
        {
            // Throws FormatException when the string is not valid Base64.
            byte[] bs = Convert.FromBase64String(base64);
            // Offset 0 makes the serializer read from the start of the decoded bytes.
            return Serializer.GetInstance().Deserialize<Coursewares>(bs, 0);
        }
    }
}
