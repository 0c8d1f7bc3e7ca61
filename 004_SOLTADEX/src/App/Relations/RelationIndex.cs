/*
 * Keeps a one-way index from each key string to a sorted, duplicate-free set of related strings.
 * AddRelation builds the entries, GetRelated reads them, and RemoveItem deletes an item both as a
 * key and from every other key's set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ESBasic.Collections;

namespace App.Relations
{
    class RelationIndex
    {
        SortedArray<string, SortedArray<string>> relations;

        public RelationIndex()
        {
            relations = new SortedArray<string, SortedArray<string>>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> GetRelated(string key, string context)
        {
            // A key that was never added yields a new empty list rather than an error.
            if (!relations.ContainsKey(key))
            {
                return new List<string>();
            }

            return relations[key].GetAll();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddRelation(string key, string related)
        {
            // Self-links and nulls are dropped, so AddRelation(a, a) leaves the index unchanged.
            if (key == related || key == null || related == null)
            {
                return;
            }

            if (!relations.ContainsKey(key))
            {
                relations.Add(key, new SortedArray<string>());
            }

            if (!relations[key].Contains(related))
            {
                relations[key].Add(related);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void RemoveItem(string item)
        {
            if (relations.ContainsKey(item))
            {
                relations.RemoveByKey(item);
            }

            // Links are stored one way only, so every set is scanned to drop links to the removed
            // item; a key whose set becomes empty stays in the index.
            foreach (SortedArray<string> relatedItems in relations.GetAllValueList())
            {
                relatedItems.Remove(item);
            }
        }
    }
}
