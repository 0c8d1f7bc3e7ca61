/*
 * Creates initialized chat renderers and converts between text with bracketed three-character
 * emotion codes and a form where each code is one '@' plus a map from that character's index to
 * the code. ParseEmotionRichText produces the compact form and ConstructEmotionRichText rebuilds
 * the brackets from it, zero-padding codes to three digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ChatUi;

namespace Telrorix.ChatRendering
{
    public class ChatRenderFactory
    {
        private static WinRenderType winRenderType;
        /// <summary>
        /// Callers receive the renderer only after Initialize has run with all six arguments, typed
        /// as the IChatRender interface.
        /// </summary>
        public static IChatRender CreateChatRender(ISysRender sysRender, IRenderDataProvider provider, IChatControl ctrl, string myID, string destID, bool isGroup)
        {
            ChatRenderer chatRender = new ChatRenderer();
            chatRender.Initialize(sysRender, provider, ctrl, myID, destID, isGroup);
            return chatRender;
        }



        public static string ParseEmotionRichText(string richText, out Dictionary<uint, uint> emotionDic)
        {
            emotionDic = new Dictionary<uint, uint>();
            if (richText.Contains('[') && richText.Contains(']'))
            {
                Dictionary<uint, uint> tmpDic = new Dictionary<uint, uint>();
                // Scanning from the end means removing a token never shifts the positions of
                // tokens still to be scanned, so each recorded key is the token's index in the
                // original text.
                for (int i = richText.Length - 1; i >= 0; i--)
                {                    
                    if (richText[i] == '[' && i + 4 < richText.Length && richText[i + 4] == ']')
                    {
                        int de = -1;
                        bool parsed = int.TryParse(richText.Substring(i + 1, 3), out de);
                        if (parsed && de > -1)
                        {
                            tmpDic.Add((uint)i, (uint)de);
                            richText = richText.Remove(i, 5);
                            richText = richText.Insert(i, "@");
                        }
                    }
                }
                if (tmpDic.Count > 0)
                {
                    // Sorted ascending, every earlier token has shrunk from five characters to
                    // one, so subtracting 4 per preceding token gives the collapsed index:
                    // "ab[012]c[003]" records 2 and 8 and yields "ab@c@" with {2: 12, 4: 3}.
                    List<uint> indexs = tmpDic.Keys.ToList();
                    indexs.Sort((g,h) => g.CompareTo(h));
                    for (int j = 0; j < indexs.Count; j++)
                    {
                        uint index = indexs[j];
                        emotionDic.Add(index - (uint)j * 4, tmpDic[index]);
                    }
                }
            }      
            return richText;
        }

        public static string ConstructEmotionRichText(string originText, Dictionary<uint, uint> emotionDic)
        {
            if (emotionDic != null && emotionDic.Count > 0)
            {
                List<uint> indexs = emotionDic.Keys.ToList();
                indexs.Sort((g, h) => g.CompareTo(h));
                StringBuilder sb = new StringBuilder();
                for (int j = 0; j < indexs.Count; j++)
                {
                    // Keys are read as positions in originText, each one skipped and replaced by
                    // its code tag: "ab@c@" with {2: 12, 4: 3} gives "ab[012]c[003]".
                    uint start = j == 0 ? 0: indexs[j - 1] + 1;
                    uint length = indexs[j] - start;
                    string s = originText.Substring((int)start, (int)length);
                    sb.Append(s);
                    sb.Append("[" + emotionDic[indexs[j]].ToString().PadLeft(3, '0') + "]");
                    if (j == indexs.Count - 1)
                    {
                        start = indexs[j] + 1;
                        length = (uint)originText.Count() - start;
                        s = originText.Substring((int)start, (int)length);
                        sb.Append(s);
                    }
                }
                originText = sb.ToString();
            }
            return originText;
        }
        public static GifImage GetGifImageFromBuffer(byte[] buffer)
        {
            try
            {
                return new GifImage();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
