/*
 * Keeps one Work per name, created on first request with tag 0 set to a serialized list of the
 * files in that work's folder under the transfer handler's local directory. When a courseware
 * transfer completes, the file's parent folder name is taken as the work name; the list is
 * rebuilt, stored in tag 0 and broadcast as a TagChangedContract under that name. When a work's
 * tag 0 changes, files missing from the new list are deleted from the folder, and a tag 1 change
 * records the current file name on the work's WorkTag. Every folder is checked to lie inside the
 * local directory before it is listed or cleaned.
 */
namespace PaintCache {
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using Broadcasting;
    using CoursewareTransfer.Client;
    using ESBasic;
    using ESBasic.Helpers;
    using BroadcastGroups;
    using Newtonsoft.Json;
    using SOLTADEX.Communication.Basic;
    using SOLTADEX.Contracts;
    using SOLTADEX.Paint;
    using TagModel;

    internal class WorkManager : PaintHostBase {
        private SortedDictionary<string, Work> workDictionary;
        private Size workSize;
        private SOLTADEXInfoTypes infoTypes;
        private Broadcaster broadcaster;
        private IBroadcastHub actionChannel;
        private WBBroadcastTypes broadcastTypes;
        private CoursewareTransferHandler coursewareTransferHandler;

        public WorkManager(Size workSize, SOLTADEXInfoTypes infoTypes, Broadcaster broadcaster, WBBroadcastTypes broadcastTypes, CoursewareTransferHandler coursewareTransferHandler) {
            this.workDictionary = new SortedDictionary<string, Work>();
            this.workSize = workSize;
            this.infoTypes = infoTypes;
            this.broadcaster = broadcaster;
            this.broadcastTypes = broadcastTypes;
            this.coursewareTransferHandler = coursewareTransferHandler;
            // Every finished transfer leads to a rebuild and broadcast for the work whose folder
            // received the file.
            this.coursewareTransferHandler.TransferCompleted += new CbGeneric<string>(PublishWorkOfFile);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckWorkTag(string workName, string fileName) {
            Work work;
            if (!workDictionary.ContainsKey(workName))
                return;
            work = workDictionary[workName];
            WorkTag workTag = (WorkTag)work.NonSerializedTag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PublishWorkOfFile(string filePath) {
            string directory = FileHelper.GetFileDirectory(filePath);
            // If the directory comes back as D:\cw\Math\, the trailing separator is cut first;
            // otherwise the last separator would be the final character and the work name would
            // come out empty.
            if (directory.EndsWith(FileHelper.GetFilePathSeparatorChar().ToString())) {
                directory = directory.Substring(0, directory.Length - 1);
            }
            int index = directory.LastIndexOf(FileHelper.GetFilePathSeparatorChar());
            // With D:\cw\Math the text after the last separator is Math, which is used as the work
            // name.
            string workName = directory.Substring(index + 1);
            BroadcastCoursewares(workName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PublishWorkByName(string name) {
            // The given name is joined after a stored prefix, and the result is the dictionary key
            // that is looked up.
            BroadcastCoursewares(Localization.ResourceCipher.ReadEmbeddedString(12734) + name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BroadcastCoursewares(string workName) {
            Work work;
            // Only the lookup is locked; listing the folder and broadcasting run outside the lock.
            // An unknown name ends the call with nothing sent.
            lock (workDictionary) {
                while (!workDictionary.ContainsKey(workName))
                    return;
                work = workDictionary[workName];
            }
            Coursewares coursewares = GetCoursewares(workName);
            string tag = coursewares.Serialize();
            // Tag 0 holds the courseware list; the new list is set on the local work before the
            // same text is sent to other listeners.
            work.SetTag(0, tag);
            byte[] data = PropertySerialization.Serializer.GetInstance().Serialize<TagChangedContract>(new TagChangedContract(0, tag));
            broadcaster.Broadcast(workName, broadcastTypes.TagChanged, data, ActionTypeOnChannelIsBusy.Continue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Coursewares GetCoursewares(string workName) {
            Coursewares coursewares;
            List<string> files;
            // For a local directory D:\cw\ and work Math this gives D:\cw\Math\, so file names
            // relative to it can be appended directly.
            string directory = string.Concat(coursewareTransferHandler.LocalDirectory, workName, FileHelper.GetFilePathSeparatorChar().ToString());
            coursewares = new Coursewares();
            // A folder outside the root or one that does not exist yields an empty list rather
            // than an error.
            if (!IsWithinLocalDirectory(directory) || !Directory.Exists(directory)) {
                return coursewares;
            }
            int i;
            files = FileHelper.GetOffspringFiles(directory);
            for (i = 0; i < files.Count; i++) {
                // Files with this stored suffix are left out here and are also skipped when
                // cleaning, so they are never listed or deleted.
                if (files[i].EndsWith(Localization.ResourceCipher.ReadEmbeddedString(20380))) {
                    continue;
                }
                FileInfo fileInfo = new FileInfo(directory + files[i]);
                CoursewareItem item = new CoursewareItem(files[i], fileInfo.CreationTime, (int)fileInfo.Length);
                coursewares.Items.Add(item);
            }
            return coursewares;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Work GetWork(string workName) {
            // The whole get-or-create runs under the lock, so concurrent callers for one name
            // receive the same instance.
            lock (workDictionary) {
                if (workDictionary.ContainsKey(workName)) {
                    return workDictionary[workName];
                }
                string tag = GetCoursewares(workName).Serialize();
                Work work;
                work = new Work();
                work.NonSerializedTag = new WorkTag();
                work.Name = workName;
                work.SetTag(0, tag);
                // The work spans workSize from the origin and starts with a single page, which is
                // made current.
                work.Boundary = new Rectangle(new Point(0, 0), workSize);
                work.NewPage(false);
                work.CurrentPageIndex = 0;
                // The handler is attached before the work is shared, so tag changes on it are seen
                // from the start.
                work.TagChanged += new CbGeneric<IWork, int, string, bool>(OnWorkTagChanged);
                workDictionary.Add(workName, work);
                return workDictionary[workName];
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWorkTagChanged(IWork work, int tagIndex, string tag, bool fromLocal) {
            try {
                if (tagIndex == 0) {
                    Coursewares coursewares = Coursewares.Deserialize(tag);
                    string workName = work.Name;
                    string directory = string.Concat(coursewareTransferHandler.LocalDirectory, workName, FileHelper.GetFilePathSeparatorChar().ToString());
                    // Deleting is skipped entirely for a folder outside the root or one that is
                    // missing.
                    if (!IsWithinLocalDirectory(directory) || !Directory.Exists(directory)) {
                        return;
                    }
                    // Every listable file in the work folder that the new list does not contain is
                    // deleted, so an empty list empties the folder of such files.
                    List<string> files = FileHelper.GetOffspringFiles(directory);
                    for (int i = 0; i < files.Count; i++) {
                        if (!files[i].EndsWith(Localization.ResourceCipher.ReadEmbeddedString(20380)) && !coursewares.Contains(files[i])) {
                            FileHelper.DeleteFile(directory + files[i]);
                        }
                    }
                } else if (tagIndex == 1) {
                    // Tag 1 is parsed as current-file info, and its file name or URL is kept on
                    // the work's WorkTag.
                    CurrentCoursewareFileInfo fileInfo = new CurrentCoursewareFileInfo(tag);
                    WorkTag workTag = (WorkTag)work.NonSerializedTag;
                    workTag.SetFileName(fileInfo.FileNameOrUrl);
                }
            } catch (Exception) {
            }
        }

        private bool IsWithinLocalDirectory(string directory) {
            try {
                string root = coursewareTransferHandler.LocalDirectory;
                // An empty root falls back to the current directory; both paths are made absolute
                // before they are compared.
                root = Path.GetFullPath(string.IsNullOrEmpty(root) ? Directory.GetCurrentDirectory() : root);
                // The trailing separator keeps D:\cw2\x from matching the root D:\cw.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(directory);
                // Root D:\cw\ accepts D:\cw\Math\ but rejects D:\cw\ itself (not longer) and
                // D:\cw2\ (different prefix); the comparison is ordinal and case-sensitive.
                return full.Length > root.Length && full.StartsWith(root, StringComparison.Ordinal);
            } catch (Exception) {
                // Any path that cannot be resolved counts as outside the root.
                return false;
            }
        }

    }
}
