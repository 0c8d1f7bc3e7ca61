/*
 * Supplies the renderer's lookups: display names, user names, head images, icons for file types,
 * failed sends and calls, a save path per file name, and an emotion table. All images are typed
 * object.
 */
using System.Collections.Generic;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 渲染数据提供
    /// </summary>
    public interface IRenderDataProvider
    {
        string GetSpeakerDisplayName(string speakerID);

        string GetUserName(string userID);

        object GetUserHeadImage(string userID);

        /// <summary>
        ///给定文件类型的扩展名,比如.doc、.gif、.xls、.ppt、.pdf，请返回对应类型的图片，如果不存在，则应该返回类型为.default的默认图片
        /// </summary>
        /// <param name="fileExtendName"></param>
        /// <returns></returns>
        object GetImageOfFileType(string fileExtendName);

        /// <summary>
        /// 返回发送失败的image
        /// </summary>
        /// <returns></returns>
        object GetImageOfSendFailed();

        object GetImageOfVideoCall();

        object GetImageOfAudioCall();

        string GetFilePathToSave(string fileName);

        /// <summary>
        /// Keyed by int here, whereas IRender's emotions dictionaries use uint.
        /// </summary>
        Dictionary<int, object> GetEmotions();
    }
}
