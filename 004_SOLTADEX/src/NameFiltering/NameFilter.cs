using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using ESBasic.Collections;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace NameFiltering
{
    internal class NameFilter
    {
        /// <summary>
        /// Sorted set of the names that IsNameAvailable refuses; AddReservedName keeps its entries
        /// unique.
        /// </summary>
        private SortedArray<string> reservedNames;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNameAvailable(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return false;
            }
            if (!name.StartsWith("soltadex://"))
            {
                return false;
            }
            // This name is always refused, whether or not it is in reservedNames.
            if (name == "soltadex://ServiceAgent")
            {
                return false;
            }
            if (reservedNames.Contains(name))
            {
                return false;
            }  

            return true;
        }  
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddReservedName(string name)
        {
            // error case, robust
            if (String.IsNullOrEmpty(name))
            {
                return;
            }
            // repeated user
            if (this.reservedNames.Contains(name))
            {
                return;
            }
            reservedNames.Add(name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveReservedName(string name)
        {
            if (!String.IsNullOrEmpty(name))
            {
                // Empty names are skipped, matching AddReservedName, which never stores them.
                reservedNames.Remove(name);
            }                 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetReservedNames()
        {
            return reservedNames.GetAll();
        }
    }
}
