using ESBasic.ObjectManagement;
using System;

namespace IdGeneration
{
    /// <summary>
    /// Each id is the prefix followed by the next value from creator.
    /// </summary>
    class ViewIdCreator : ICreator<String>
    {
        DefaultCreator creator;
        String prefix;
        public String Create()
        {
            return this.prefix + this.creator.Create().ToString();
        }
    }
}
