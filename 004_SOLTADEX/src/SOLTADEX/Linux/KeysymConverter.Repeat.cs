/*
 * Maps a Windows key code to the Linux code whose KeysymLinux member has the same name; codes that
 * KeysymWindows doesn't name come back unchanged.
 */
using System;

namespace SOLTADEX.Linux
{
    public static class KeysymConverter
    {
        public static int ConvertKeysymWinToLinux(int key)
        {
            string keyWin = Enum.GetName(typeof(KeysymWindows), key);
            if (!string.IsNullOrEmpty(keyWin))
            {
                // Enum.Parse throws if KeysymLinux has no member by that name.
                KeysymLinux keyL = (KeysymLinux)Enum.Parse(typeof(KeysymLinux), keyWin);
                return (int)keyL;
            }
            return key;
        }
    }
}
