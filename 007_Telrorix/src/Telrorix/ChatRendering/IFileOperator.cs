/*
 * Performs file actions: opening a message's file or folder, or offline-sending a path.
 */
namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 文件操作
    /// </summary>
    public interface IFileOperator
    {
        void OpenFile(string msgID);

        void OpenFolder(string msgID);

        void TurnOfflineSendFile(string filePath);
    }
}
