/*
 * Keeps the page images for a list of courseware files, either preloaded into a cache keyed by
 * page position or, in lazy mode, loaded from disk on each request. Reset calls Dispose and then
 * Initialize, so images cached from the previous list are passed to the UI dispatcher for disposal
 * before the new list loads. Subclasses supply only the file-loading step.
 */
#pragma warning disable 109
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ESBasic.ObjectManagement.Managers;

namespace SOLTADEX.Passive.WhiteBoard;

public abstract class BaseCoursewareImageManager : ICoursewareImageManager, IDisposable
{
   bool isLazyLoad;

   /// <summary>
   /// The list of courseware image files.
   /// </summary>
   List<string> imageFiles;

   /// <summary>
   /// Image cache.
   /// </summary>
   SafeDictionary<int, SoltadexImage> imageCache = new SafeDictionary<int, SoltadexImage>();

   protected abstract SoltadexImage LoadImageFromFile(string filePath);

   [MethodImpl(MethodImplOptions.NoInlining)]
   void Initialize(List<string> imageList, bool lazyLoad)
   {
      imageFiles = imageList;
      isLazyLoad = lazyLoad;

      // Preload.
      if (!isLazyLoad)
      {
         // Keys run from 0 to Count-1, which matches the page indices GetCoursewareImage looks up
         // and the range Dispose walks.
         for (int i = 0; i < imageFiles.Count; i++)
         {
            var img = LoadImageFromFile(imageFiles[i]);
            imageCache.Add(i, img);
         }
      }
   }

   #region ICoursewareImageManager Members

   [MethodImpl(MethodImplOptions.NoInlining)]
   public SoltadexImage GetCoursewareImage(int pageIndex)
   {
      if (!isLazyLoad)
      {
         var img = imageCache.Get(pageIndex);
         return img;
      }

      // For example, with 5 files an index of 5 returns null instead of reading a file.
      if (pageIndex >= imageFiles.Count)
      {
         return null;
      }

      // Only read from files to support multi-threading.
      return LoadImageFromFile(imageFiles[pageIndex]);
   }

   #endregion

   #region IDisposable Members

   [MethodImpl(MethodImplOptions.NoInlining)]
   public void Dispose()
   {
      if (!isLazyLoad)
      {
         for (int index = 0; index < imageCache.Count; index++)
         {
            var img = imageCache.Get(index);
            GlobalUtil.UiDispatcher.DiposeImage(img);
         }
         imageCache.Clear();
      }
   }

   [MethodImpl(MethodImplOptions.NoInlining)]
   public void Reset(List<string> imageList, bool lazyLoad)
   {
      Dispose();

      Initialize(imageList, lazyLoad);
   }

   #endregion
}
#pragma warning restore 109
