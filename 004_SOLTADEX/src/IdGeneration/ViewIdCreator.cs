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

        /// <summary>
        /// Ids start with the prefix (the local user's ID), numbered from 1.
        /// </summary>
        public ViewIdCreator(String prefix)
        {
            this.prefix = prefix;
            this.creator = new DefaultCreator(0);
        }

        public String Create()
        {
            return this.prefix + this.creator.Create().ToString();
        }
    }
}
