/*
 * Keeps one file name; SetFileName assigns it only when it differs from GetFileName's result.
 */
using System.Runtime.CompilerServices;

namespace WorkTags
{
    class WorkTagState
    {
        private string fileName; [MethodImpl(MethodImplOptions.NoInlining)] public void SetFileName(string name){ while (name != GetFileName()) { fileName = name; return; } } [MethodImpl(MethodImplOptions.NoInlining)] public string GetFileName() => fileName;
    }
}
