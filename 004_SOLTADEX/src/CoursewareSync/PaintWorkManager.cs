/*
 * Keeps one whiteboard Work per name and stores, in that work's tag 0, a serialized list of the
 * files in a folder named after the work under the courseware root. When a courseware file
 * changes, the work name is taken from the file's folder, the list is rebuilt, written to tag 0
 * and broadcast as a TagChanged message on the channel named after the work. When tag 0 of a work
 * changes, files the new list no longer holds are deleted from the folder. A tag 1 change records
 * the current file name in the work's WorkTagState.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DcgLnNxgJqrxlIAf0EW;
using ESBasic.Helpers;
using ESBasic.Loggers;
using SOLTADEX.Paint;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Contracts;
using System.Runtime.CompilerServices;
using System.Linq;
using Resources;
using yvHqLEExZ9Kr3tpMbnh;
using yApgqwxbKgA4ZHTl9yO;
using evsaGJEVCfriC7GQTIW;
using PropertySerialization;
using WorkTags;

namespace CoursewareSync
{
    class PaintWorkManager : WorkSyncBase
    {
        /// <summary>
        /// Keyed by work name; every lookup or insert locks on this dictionary.
        /// </summary>
        private SortedDictionary<string, Work> workDictionary;
        /// <summary>
        /// Gives the boundary size of each work that GetWork creates.
        /// </summary>
        private Size workSize;
        private SOLTADEXInfoTypes infoTypes;
        private Broadcaster broadcaster;
        private ChannelRegistry channelRegistry;
        private WBBroadcastTypes broadcastTypes;
        private CoursewarePathProvider coursewarePathProvider;
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnFileUploaded(string workName, string fileName)
        {
            Work work;
            lock (workDictionary)
            {
                if (!workDictionary.TryGetValue(workName, out work))
                    return;
            }
            WorkTagState state = (WorkTagState)work.NonSerializedTag;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnCoursewareFileChanged(string filePath)
        {
            // The work name is the last folder in the path. For example, a directory of "cw/math/"
            // is trimmed to "cw/math", and the text after the last separator gives "math".
            string directory = ESBasic.Helpers.FileHelper.GetFileDirectory(filePath); if (directory.EndsWith(ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString()))
            {
                directory = directory.Substring(0, directory.Length - 1);
            }
            int index = directory.LastIndexOf(ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar());
            // With no separator, index is -1 and the whole directory string is used as the name.
            string workName = directory.Substring(index + 1); this.RefreshCoursewares(workName);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void NotifyNamed(string name)
        {
            // A fixed prefix read from resources is put before the given name to form the work
            // name.
            RefreshCoursewares(ResourceStringDecoder.DecodeResourceString(12734) + name);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void RefreshCoursewares(string workName)
        {
            Work work;
            lock (workDictionary)
            {
                // Unknown names are ignored here; unlike GetWork, this path never creates a work.
                if (!workDictionary.TryGetValue(workName, out work))
                    return;
            }
            Coursewares coursewares = LoadCoursewares(workName);
            // The tag is set on the local work before the same value is broadcast, so the server
            // copy and the clients hold the same list.
            string tag = coursewares.Serialize(); work.SetTag(0, tag); byte[] data = Serializer.GetInstance().Serialize<TagChangedContract>(new TagChangedContract(0, tag)); broadcaster.Broadcast(workName, broadcastTypes.TagChanged, data, ActionTypeOnChannelIsBusy.Continue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Coursewares LoadCoursewares(string workName)
        {
            Coursewares coursewares = new Coursewares();
            // The root is joined with no separator of its own, so it must end with one for the
            // name to become a subfolder.
            string directory = coursewarePathProvider.GetCoursewareRootPath() + workName + ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString();
            // A folder that is missing or resolves outside the root yields an empty list rather
            // than an error.
            if (!IsUnderCoursewareRoot(directory) || !Directory.Exists(directory))
                return coursewares;
            List<string> files = ESBasic.Helpers.FileHelper.GetOffspringFiles(directory);
            for (int index = 0; index < files.Count; index++)
            {
                // Entries are appended to directory, so they are treated as relative paths; names
                // ending with the resource suffix are left out of the list.
                if (!files[index].EndsWith(ResourceStringDecoder.DecodeResourceString(20380)))
                {
                    FileInfo fileInfo = new FileInfo(directory + files[index]);
                    CoursewareItem item = new CoursewareItem(files[index], fileInfo.CreationTime, (int)fileInfo.Length);
                    coursewares.Items.Add(item);
                }
            }
            return coursewares;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsUnderCoursewareRoot(string directory)
        {
            try
            {
                string root = coursewarePathProvider.GetCoursewareRootPath();
                string separator = Path.DirectorySeparatorChar.ToString();
                // An empty root is treated as the current directory.
                string fullRoot = Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
                // The trailing separator stops a sibling folder from matching. For example, root
                // "/cw/" is not a prefix of "/cw2/x/".
                if (!fullRoot.EndsWith(separator))
                    fullRoot += separator;
                // GetFullPath resolves ".." segments, so a work name that climbs out of the root
                // fails the prefix test.
                string fullDirectory = Path.GetFullPath(directory);
                if (!fullDirectory.EndsWith(separator))
                    fullDirectory += separator;
                // Ordinal comparison is case-sensitive.
                return fullDirectory.StartsWith(fullRoot, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                // A path that GetFullPath rejects counts as outside the root.
                return false;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Work GetWork(string workName)
        {
            // Creation happens inside the lock, so concurrent callers with the same name get the
            // same Work.
            lock (workDictionary)
            {
                if (!workDictionary.ContainsKey(workName))
                {
                    Coursewares coursewares = LoadCoursewares(workName);
                    string tag = coursewares.Serialize();
                    Work work = new Work();
                    // OnWorkTagChanged and OnFileUploaded cast NonSerializedTag to this type.
                    work.NonSerializedTag = new WorkTagState();
                    work.Name = workName;
                    work.SetTag(0, tag);
                    work.Boundary = new System.Drawing.Rectangle(new Point(0, 0), workSize);
                    work.NewPage(false);
                    work.CurrentPageIndex = 0;
                    // The handler is attached after the initial SetTag, so that first assignment
                    // cannot reach OnWorkTagChanged.
                    work.TagChanged += new ESBasic.CbGeneric<IWork, int, string, bool>(OnWorkTagChanged);
                    workDictionary.Add(workName, work);
                }
                return workDictionary[workName];
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWorkTagChanged(IWork work, int tagIndex, string tagValue, bool flag)
        {
            try
            {
                if (tagIndex == 0)
                {
                    string serialized = tagValue; string workName = work.Name; Coursewares coursewares = Coursewares.Deserialize(serialized); string directory = coursewarePathProvider.GetCoursewareRootPath() + workName + ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar().ToString();
                    if (!IsUnderCoursewareRoot(directory) || !Directory.Exists(directory))
                        return;

                    var files = ESBasic.Helpers.FileHelper.GetOffspringFiles(directory);
                    foreach (string file in files)
                    {
                        // A file is kept if it has the resource suffix or is listed. For example,
                        // with a.ppt and b.pdf on disk and only a.ppt listed, b.pdf is deleted.
                        bool removed = !file.EndsWith(ResourceStringDecoder.DecodeResourceString(20380)) && !coursewares.Contains(file);
                        if (removed)
                            ESBasic.Helpers.FileHelper.DeleteFile(directory + file);
                    }
                }
                else if (tagIndex == 1)
                {
                    // The tag 1 value is parsed into the current file info.
                    CurrentCoursewareFileInfo fileInfo = new CurrentCoursewareFileInfo(tagValue); WorkTagState state = (WorkTagState)work.NonSerializedTag;
                    state.SetFileName(fileInfo.FileNameOrUrl);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
