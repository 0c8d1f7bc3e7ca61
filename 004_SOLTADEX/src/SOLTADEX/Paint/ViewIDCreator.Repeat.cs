/*
 * Supplies string view IDs by converting another creator's generated value to text.
 */
using ESBasic.ObjectManagement;

namespace SOLTADEX.Paint
{
    public class ViewIDCreator : ESBasic.ObjectManagement.ICreator<string>
    {
        private DefaultCreator defaultCreator = null;
        public string Create()
        {
            // ToString adapts the inner creator's result to the string-typed ICreator contract.
            return this.defaultCreator.Create().ToString();
        }
    }
}
