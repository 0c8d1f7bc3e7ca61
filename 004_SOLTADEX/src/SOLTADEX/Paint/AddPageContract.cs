/*
 * Wraps one Page as a serializable message for adding a page. The parameterless constructor leaves
 * Page null until the property is set.
 */
using ESBasic;
using System;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 添加新页面的协议
    /// </summary>
    [Serializable]
    public class AddPageContract
    {
        public AddPageContract(Page page)
        {
            this.Page = page;
        }

        /// <summary>
        /// Backing field for Page; the setter stores any value given, null included.
        /// </summary>
        Page page;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public AddPageContract()
        {
        }

        /// <summary>
        /// 页面。
        /// </summary>
        public Page Page
        {
            get
            {
                return this.page;
            }
            set
            {
                this.page = value;
            }
        }

    }
}
