/*
 * Supplies the chat renderer with display data. Names pass user and speaker IDs through unchanged.
 * Images come from CommonHelper lookups, the shared emotion dictionary and CPF's error image.
 */
using System.Collections.Generic;
using Telrorix.ChatRendering;
using SOLTADEX.Passive;
using ESBasic.ObjectManagement.Managers;
using CPF;
using CPF.Drawing;

namespace GALREDEX.ClientLinux.Tools
{
    public class RenderDataProvider : IRenderDataProvider
    {
        public string GetSpeakerDisplayName(string speakerID)
        {
            return speakerID;
        }

        public string GetUserName(string userID)
        {
            return userID;
        }

        public object GetUserHeadImage(string speakerID)
        {
            return CommonHelper.GetUserHead4ID(speakerID);
        }

        public object GetImageOfFileType(string fileExtendName)
        {
            return CommonHelper.GetFileIconBitmap(fileExtendName);
        }

        public string GetFilePathToSave(string fileName)
        {
            return CommonHelper.GetFilePathToSave(fileName);
        }

        public Dictionary<int,object> GetEmotions()
        {
            // Returns the static dictionary itself. It is null until
            // GlobalResourceManager.Initialize has run, and any later change to it is visible to
            // the renderer.
            return GlobalResourceManager.EmotionDictionary;
        }

        public object GetImageOfSendFailed()
        {
            return CPF.Styling.ResourceManager.ErrorImage;
        }

        public object GetImageOfVideoCall()
        {
            // FindAssetsBitmap is called again on each request, so the bitmap is not cached here.
            return CommonHelper.FindAssetsBitmap("videoCall.png");
        }

        public object GetImageOfAudioCall()
        {
            return CommonHelper.FindAssetsBitmap("audioCall.png");
        }
    }

}
