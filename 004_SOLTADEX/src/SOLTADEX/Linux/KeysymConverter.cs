/*
 * Translates a key code by matching enum member names from KeysymWindows to KeysymLinux, returning
 * codes that have no Windows name as given.
 */
using System;

namespace SOLTADEX.Linux
{
	public static class KeysymConverter
	{
		public static int ConvertKeysymWinToLinux(int key)
		{
			string text = Enum.GetName(typeof(KeysymWindows), key);
			if (string.IsNullOrEmpty(text))
			{
				return key;
			}
			KeysymLinux keysymLinux = (KeysymLinux)Enum.Parse(typeof(KeysymLinux), text);
			return (int)keysymLinux;
		}
	}
}
