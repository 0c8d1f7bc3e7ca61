/*
 * Produces view IDs as strings from a DefaultCreator built with 0.
 */
using ESBasic.ObjectManagement;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 视图ID创建器
    /// </summary>
    public class ViewIDCreator : ICreator<string>
    {
        /// <summary>
        /// Instance field, so separate ViewIDCreator objects do not share this creator's state.
        /// </summary>
        private DefaultCreator defaultCreator = new DefaultCreator(0);

        public string Create()
        {
            return this.defaultCreator.Create().ToString();
        }
    }
}
