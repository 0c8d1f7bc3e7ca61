/*
 * Carries one group broadcast as a plain data holder: a group ID, an integer type code, the
 * sender's ID in Tag, and a byte payload. Each property reads and writes its own field with no
 * checks, so unset strings and Content stay null and InformationType stays 0.
 */
using SOLTADEX.Communication.Basic;
using Message;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 转发时附带发送者ID
    /// </summary>
    public class BroadcastContract2
    {
        

        string _GroupID;
        /// <summary>
        /// 群ID        
        /// </summary>
        public string GroupID { get => _GroupID; set => _GroupID = value; }


        int _InformationType;
        /// <summary>
        /// 信息的类型编号，更多消息内容会在对方解析
        /// </summary>
        public int InformationType { get => _InformationType; set => _InformationType = value; }

        string _Tag;
        /// <summary>
        /// 发送者的ID
        /// </summary>
        public string Tag { get => _Tag; set => _Tag = value; }

        /// <summary>
        /// The array is kept by reference and is not copied on get or set.
        /// </summary>
        byte[] _Content;
        /// <summary>
        /// 文字信息/图片/文件/二进制等    
        /// </summary>
        public byte[] Content { get => _Content; set => _Content = value; }



    }
}
