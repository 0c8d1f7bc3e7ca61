/*
 * Writes numbered file packages into a temporary file in order, then moves that file to its final
 * name once the expected size is reached. A session either creates a fresh temporary file or
 * appends to a cached partial one. SendFilePackage writes packages directly or holds them until
 * the gap before them is filled. Progress, disruption and completion are reported to registered
 * listeners. ProcessPending works as a watchdog: on repeated calls it cancels the session when no
 * package arrived since the previous call, and it shares receivedCount and isStopped with the
 * writing path.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
namespace FileTransfer
{
 using ESBasic;
 using ESBasic.Helpers;
 using ESBasic.Loggers;
 using SOLTADEX.Communication.Plus.FileTransceiver;
 class FileSendSession : FileTransfer.IFileTransferObserver
 {
  EventSafeTrigger eventSafeTrigger;
  IAgileLogger logger;
  /// <summary>
  /// transferredBytes is compared against totalSize to detect completion. In a resumed session it
  /// starts at the length already on disk.
  /// </summary>
  string fileName;string tempFilePath; ulong transferredBytes;
  System.IO.FileStream fileStream;
  ulong totalSize;
  string projectID;
  /// <summary>
  /// Set by completion or by Cancel. Once set, SendFilePackage and ProcessPending return without
  /// doing anything.
  /// </summary>
  volatile bool isStopped;
  string localPath;
  CbFileSendedProgress fileSendedProgress;
  CbFileTransDisruptted fileTransDisruptted;
  // Receives into fileName plus the temporary suffix; the finished file is moved to fileName.
  public FileSendSession(IAgileLogger logger, string projectID, string fileName, ulong totalSize, string tempSuffix)
  {
   this.Init(logger, projectID, fileName, fileName + tempSuffix, totalSize);
   fileStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
  }
  // Resumes a cached partial file: the bytes already on disk count as transferred.
  public FileSendSession(IAgileLogger logger, string projectID, FileCaching.Items.CacheFileItem item)
  {
   this.Init(logger, projectID, item.GetETag(), item.GetFilePath(), item.GetSize());
   fileStream = new System.IO.FileStream(tempFilePath, System.IO.FileMode.Append, System.IO.FileAccess.Write);
   transferredBytes = (ulong)fileStream.Length;
  }
  void Init(IAgileLogger logger, string projectID, string fileName, string tempFilePath, ulong totalSize)
  {
   this.logger = logger;
   this.projectID = projectID;
   this.fileName = fileName;
   // For the resume constructor this is the cached item's ETag, not a path on disk.
   this.localPath = fileName;
   this.tempFilePath = tempFilePath;
   this.totalSize = totalSize;
   eventSafeTrigger = new EventSafeTrigger();
   eventSafeTrigger.AgileLogger = logger;
  }
  public string GetFileName() { return fileName; }
  public string GetSourceAddress() { return tempFilePath; }
  public ulong GetTransferredBytes() { return transferredBytes; }
  /// <summary>
  /// Lock-free update: the combined delegate is stored only if the field still holds the value it
  /// was built from; otherwise it retries with the newer value. The other three listener methods
  /// use the same loop.
  /// </summary>
  public void AddFileSendedListener(CbFileSendedProgress handler)
  {
   CbFileSendedProgress current = fileSendedProgress, original;
   do
   {
    original = current;
    CbFileSendedProgress combined = (CbFileSendedProgress)Delegate.Combine(original, handler);
    current = System.Threading.Interlocked.CompareExchange(ref fileSendedProgress, combined, original);
   } while ((object)current != (object)original);
  }
  public void RemoveFileSendedListener(CbFileSendedProgress handler)
  {
   CbFileSendedProgress current = fileSendedProgress, original;
   do
   {
    original = current;
    CbFileSendedProgress removed = (CbFileSendedProgress)Delegate.Remove(original, handler);
    current = System.Threading.Interlocked.CompareExchange(ref fileSendedProgress, removed, original);
   } while ((object)current != (object)original);
  }
  public void AddFileTransDisruptedListener(CbFileTransDisruptted handler)
  {
   CbFileTransDisruptted current = fileTransDisruptted, original;
   do
   {
    original = current;
    CbFileTransDisruptted combined = (CbFileTransDisruptted)Delegate.Combine(original, handler);
    current = System.Threading.Interlocked.CompareExchange(ref fileTransDisruptted, combined, original);
   } while ((object)current != (object)original);
  }
  public void RemoveFileTransDisruptedListener(CbFileTransDisruptted handler)
  {
   CbFileTransDisruptted current = fileTransDisruptted, original;
   do
   {
    original = current;
    CbFileTransDisruptted removed = (CbFileTransDisruptted)Delegate.Remove(original, handler);
    current = System.Threading.Interlocked.CompareExchange(ref fileTransDisruptted, removed, original);
   } while ((object)current != (object)original);
  }
  public event CbGeneric<string> FileTransCompleted;
  int receivedCount;
  void NotifyCompletedDelayed()
  {
   // Blocks the calling thread for one second, then raises FileTransCompleted on that same thread
   // with the session's projectID.
   System.Threading.Thread.Sleep(1000);
   eventSafeTrigger.Action<string>(Localization.ResourceCipher.ReadEmbeddedString(27976), FileTransCompleted, projectID);
  }
  /// <summary>
  /// lastIndex is the index of the last package written. Because it starts at 0, the first package
  /// written at once is the one with Index 1.
  /// </summary>
  byte lastIndex;
  /// <summary>
  /// One slot per possible byte index, so a waiting package is found directly by the index it
  /// expects next.
  /// </summary>
  FilePackage[] packageBuffer = new FilePackage[1<<8];
  public void SendFilePackage(FilePackage a)
  {
   if (isStopped || fileStream == null) return;
   receivedCount++;
   // Example: with lastIndex 4, package 7 arrives and is stored in slot 7. When package 5 arrives
   // it is written and lastIndex becomes 5. Slot 6 is empty, so package 7 keeps waiting.
   byte nextIndex = (byte)(lastIndex + 1);
   if (a.Index != nextIndex)
   {
    packageBuffer[(int)a.Index] = a;
    return;
   }
   WritePackage(a);
   lastIndex++;
   // Byte arithmetic wraps, so after index 255 the next expected index is 0.
   nextIndex = (byte)(lastIndex + 1);
   // Writes every consecutive package already waiting and clears each slot, so a slot can be
   // reused after the index wraps.
   while (packageBuffer[(int)nextIndex] != null)
   {
    FilePackage buffered = packageBuffer[(int)nextIndex];
    packageBuffer[(int)nextIndex] = null;
    WritePackage(buffered);
    lastIndex++;
    nextIndex = (byte)(lastIndex + 1);
   }
  }
  void WritePackage(FilePackage a)
  {
   try
   {
    fileStream.Write(a.Data, 0, a.Data.Length);
    transferredBytes += (ulong)a.Data.Length;
    fileSendedProgress.Invoke(a.ProjectID, totalSize, transferredBytes);
    // Completion needs an exact match, so a total that skips past totalSize never finishes the
    // file.
    if (transferredBytes == totalSize)
    {
     fileStream.Flush();
     fileStream.Close();
     fileStream = null;
     // Stopping before the move makes any packages that arrive later get ignored.
     isStopped = true;
     // A file already at the destination is replaced by the one received.
     System.IO.File.Move(tempFilePath, fileName, true);
     // Raised asynchronously and with the package's ProjectID, unlike NotifyCompletedDelayed.
     eventSafeTrigger.ActionAsyn<string>(Localization.ResourceCipher.ReadEmbeddedString(27976), FileTransCompleted, a.ProjectID);
    }
   }
   catch (Exception ee)
   {
    // The write error is logged and listeners receive InnerError. The stream and isStopped are
    // left unchanged.
    logger.Log(ee, Localization.ResourceCipher.ReadEmbeddedString(28016), ErrorLevel.Standard);
    fileTransDisruptted.Invoke(projectID, FileTransDisrupttedType.InnerError, ee.Message);
   }
  }
  /// <summary>
  /// The flag b decides whether the temporary file is deleted, and c is the message passed to
  /// disruption listeners. When the stream is already null, the method returns without notifying
  /// anyone.
  /// </summary>
  public void Cancel(FileTransDisrupttedType a, bool b, string c)
  {
   try
   {
    if (fileStream == null)
    {
     return;
    }
    isStopped = true;
    fileStream.Flush();
    fileStream.Close();
    fileStream = null;
    if (b)
    {
     System.IO.File.Delete(tempFilePath);
    }
   }
   catch (Exception e)
   {
    logger.Log(e, "FileSendSession.Cancel", ErrorLevel.Standard);
    // Best-effort cleanup after a failed close: the stream is still released, and any further
    // errors are swallowed.
    if (fileStream != null)
    {
     try { fileStream.Dispose(); } catch (Exception) { }
     fileStream = null;
    }
    if (b)
    {
     try { System.IO.File.Delete(tempFilePath); } catch (Exception) { }
    }
   }
   // Listeners are notified whether or not cleanup succeeded.
   fileTransDisruptted.Invoke(projectID, a, c);
  }
  public Snapshots.FileRecord GetTransferState() { return new Snapshots.FileRecord(projectID, totalSize, transferredBytes); }
  public bool IsTransferring() { return false; }
  public string GetLocalPath() { return localPath; }
  public ulong GetTotalSize() { return totalSize; }
  public ulong GetFileSize() { return totalSize; }
  bool checkStarted;
  int lastCheckedCount;
  /// <summary>
  /// Meant to be called periodically. The first call only records a baseline. A later call that
  /// sees no new packages cancels the session and keeps the temporary file. Example: a count of 0
  /// at both calls gives Timeout4FirstPackage, while 10 at both calls gives NetworkSpeedSlow.
  /// </summary>
  public void ProcessPending()
  {
   if (isStopped) return;
   if (!checkStarted)
   {
    lastCheckedCount = receivedCount;
    checkStarted = true;
    return;
   }
   int delta = receivedCount - lastCheckedCount;
   if (delta > 0)
   {
    lastCheckedCount = receivedCount;
    return;
   }
   if (receivedCount == 0) Cancel(FileTransDisrupttedType.Timeout4FirstPackage, false, Localization.ResourceCipher.ReadEmbeddedString(28313));
   else Cancel(FileTransDisrupttedType.NetworkSpeedSlow, false, Localization.ResourceCipher.ReadEmbeddedString(28302));
  }
 }
}
