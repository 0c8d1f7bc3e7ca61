/*
 * Holds a work's current courseware file name; SetFileName assigns a new name only when it differs
 * from the stored one.
 */
namespace TagModel {
    using System.Runtime.CompilerServices;

    internal class WorkTag {
        private string fileName;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetFileName(string name) {
            while (true) {
                bool same = name == GetFileName();
                if (same) {
                    break;
                }
                fileName = name;
                break;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        public string GetFileName() {
            return fileName;
        }
    }
}
