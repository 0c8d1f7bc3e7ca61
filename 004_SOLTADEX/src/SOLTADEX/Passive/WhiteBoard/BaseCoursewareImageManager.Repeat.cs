/*
 * Serves courseware page images by page index from a list of file paths, either preloading all of
 * them into a cache keyed 0 to n-1 or, in lazy mode, loading a fresh image from disk on each
 * request. Reset releases the previous set before it installs the new one.
 */
namespace SOLTADEX.Passive.WhiteBoard;

using System;
using System.Collections.Generic;

using ESBasic.ObjectManagement.Managers;

public abstract class BaseCoursewareImageManager : ICoursewareImageManager, IDisposable {
    private bool lazyLoad;
    private SafeDictionary<int, SoltadexImage> imageDict = new SafeDictionary<int, SoltadexImage>();
    private List<string> imageFileList;

    protected abstract SoltadexImage LoadImageFromFile(string filePath);

    public void Reset(List<string> imageList, bool lazyLoad) {
        // Runs before the mode is replaced, so the old set is released under the mode it was
        // loaded with.
        this.Dispose();
        this.imageFileList = imageList;
        this.lazyLoad = lazyLoad;

        if (!this.lazyLoad) {
            for (int i = 0; i < this.imageFileList.Count; i++) {
                var image = this.LoadImageFromFile(this.imageFileList[i]);
                this.imageDict.Add(i, image);
            }
        }
    }

    public SoltadexImage GetCoursewareImage(int pageIndex) {
        // In lazy mode an index at or past the list's end returns null without reading a file.
        return this.lazyLoad ? (pageIndex >= this.imageFileList.Count? null : this.LoadImageFromFile(this.imageFileList[pageIndex])) : this.imageDict.Get(pageIndex);
    }

    public void Dispose() {
        if (this.lazyLoad) {
            return;
        }

        for (int i = 0; i < this.imageDict.Count; i++) {
            var image = this.imageDict.Get(i);
            GlobalUtil.UiAdapter.DiposeImage(image);
        }

        this.imageDict.Clear();
    }
}
