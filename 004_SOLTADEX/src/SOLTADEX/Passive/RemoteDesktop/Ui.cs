// Plain stand-in for the viewer's system-wide keyboard hook (an operating-system hook, not rebuilt):
// it keeps the key handlers and whether the hook is installed, but no key ever reaches it.
using System;

namespace SOLTADEX.Passive.RemoteDesktop
{
    internal static class Ui
    {
        internal static class Dispatcher
        {
            private static Action<int, bool> keyHandlers;
            private static bool hookInstalled;

            public static void AddKeyHandler(Action<int, bool> handler)
            {
                keyHandlers += handler;
            }

            public static void RemoveKeyHandler(Action<int, bool> handler)
            {
                keyHandlers -= handler;
            }

            public static void InstallHook()
            {
                hookInstalled = true;
            }

            public static void UninstallHook()
            {
                hookInstalled = false;
            }
        }
    }
}
