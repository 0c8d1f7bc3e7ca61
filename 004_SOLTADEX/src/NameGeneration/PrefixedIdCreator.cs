/*
 * Builds string identifiers by appending the text of the next value from a counter creator to a
 * fixed prefix.
 */
using ESBasic.ObjectManagement;

namespace NameGeneration
{
    internal class PrefixedIdCreator : ICreator<string>
    {
        private DefaultCreator counterCreator;
        private string prefix;
        #region ICreator<string> 成员

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Create()
        {
            // counterCreator must be set before the first call. A null prefix only yields the bare
            // counter text.
            return prefix + counterCreator.Create().ToString();
        }

        #endregion
    }
}
