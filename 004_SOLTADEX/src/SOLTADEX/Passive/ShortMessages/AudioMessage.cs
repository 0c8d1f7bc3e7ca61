/*
 * Holds one recorded audio clip as a list of byte arrays, with a numeric ID, a creator ID, a
 * length in milliseconds and an optional free-form Tag. It is marked Serializable. Three events
 * report playback progress, and the internal Raise methods fire them with the message itself as
 * the argument; the shown code imposes no order among them. Subscribing and unsubscribing use a
 * compare-and-swap loop on each event's delegate field, so concurrent add and remove calls don't
 * lose handlers. GetUniqueID joins the creator and ID into one string key.
 */
using System;
using System.Collections.Generic;
using ESBasic;

namespace SOLTADEX.Passive.ShortMessages
{
    /// <summary>
    ///  一段音频消息，可长可短
    /// </summary>
    [Serializable]
    public class AudioMessage
    {
        /// <summary>
        /// Backing delegate for PlayStarted. It is null while nobody is subscribed, which is why
        /// RaisePlayStarted tests it before invoking.
        /// </summary>
        CbGeneric<AudioMessage> playStartedEvent;
        /// <summary>
        ///  开始播放回调函数，参数是正在开始播放的音频信息对象
        /// </summary>
        public event CbGeneric<AudioMessage> PlayStarted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                // Lock-free add: read the current delegate, build a combined one, and publish it
                // only if the field still holds the value that was read. If another thread changed
                // the field meanwhile, CompareExchange returns the newer value and the loop
                // retries with it. Without the loop, two simultaneous subscriptions could
                // overwrite each other and drop a handler.
                CbGeneric<AudioMessage> prev = playStartedEvent;
                CbGeneric<AudioMessage> comparand;
                do
                {
                    comparand = prev;
                    CbGeneric<AudioMessage> value2 = (CbGeneric<AudioMessage>)Delegate.Combine(comparand, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref playStartedEvent, value2, comparand);
                } while (prev != comparand);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                // Removal retries the same way. Delegate.Remove returns the list unchanged when
                // value isn't subscribed, and null once the last handler is gone. Removing an
                // unknown handler therefore leaves the field as it was, and emptying the list
                // sends it back to null.
                CbGeneric<AudioMessage> prev = playStartedEvent;
                CbGeneric<AudioMessage> comparand;
                do
                {
                    comparand = prev;
                    CbGeneric<AudioMessage> value2 = (CbGeneric<AudioMessage>)Delegate.Remove(comparand, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref playStartedEvent, value2, comparand);
                } while (prev != comparand);
            }
        }

        CbGeneric<AudioMessage> playFinishedEvent;
        /// <summary>
        ///  播放音频完成回调函数,参数是刚刚结束播放的音频信息对象
        /// </summary>
        public event CbGeneric<AudioMessage> PlayFinished
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                // Same compare-and-swap loop, but on its own field, so subscriptions to
                // PlayFinished never contend with those to the other two events.
                CbGeneric<AudioMessage> prev = playFinishedEvent;
                CbGeneric<AudioMessage> comparand;
                do
                {
                    comparand = prev;
                    CbGeneric<AudioMessage> value2 = (CbGeneric<AudioMessage>)Delegate.Combine(comparand, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref playFinishedEvent, value2, comparand);
                } while (prev != comparand);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                CbGeneric<AudioMessage> prev = playFinishedEvent;
                CbGeneric<AudioMessage> comparand;
                do
                {
                    comparand = prev;
                    CbGeneric<AudioMessage> value2 = (CbGeneric<AudioMessage>)Delegate.Remove(comparand, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref playFinishedEvent, value2, comparand);
                } while (prev != comparand);
            }
        }

        CbGeneric<AudioMessage> playInterruptedEvent;
        /// <summary>
        ///  播放音频被中断回调函数,参数是被中断的音频信息对象
        /// </summary>
        public event CbGeneric<AudioMessage> PlayInterrupted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add
            {
                // Same retry pattern for PlayInterrupted; a failed swap simply rereads the field
                // and combines again.
                CbGeneric<AudioMessage> prev = playInterruptedEvent;
                CbGeneric<AudioMessage> comparand;
                do
                {
                    comparand = prev;
                    CbGeneric<AudioMessage> value2 = (CbGeneric<AudioMessage>)Delegate.Combine(comparand, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref playInterruptedEvent, value2, comparand);
                } while (prev != comparand);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove
            {
                CbGeneric<AudioMessage> prev = playInterruptedEvent;
                CbGeneric<AudioMessage> comparand;
                do
                {
                    comparand = prev;
                    CbGeneric<AudioMessage> value2 = (CbGeneric<AudioMessage>)Delegate.Remove(comparand, value);
                    prev = System.Threading.Interlocked.CompareExchange(ref playInterruptedEvent, value2, comparand);
                } while (prev != comparand);
            }
        }

        /// <summary>
        /// GetUniqueID does not use ID alone but pairs it with CreatorID. Two creators that use the
        /// same number therefore still yield different strings.
        /// </summary>
        int id;
        /// <summary>
        ///  音频编号，唯一
        /// </summary>
        public int ID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return id;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                id = value;
            }
        }

        /// <summary>
        ///  负责人ID,即创建人的ID
        /// </summary>
        string creator;

        public string CreatorID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return creator;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                creator = value;
            }
        }

        /// <summary>
        /// The span is stored exactly as given and is never computed from AudioList. For example,
        /// 3500 means 3.5 seconds no matter how many chunks the list holds.
        /// </summary>
        int span;
        /// <summary>
        ///  音频时长，单位为毫秒
        /// </summary>
        public int SpanInMSecs
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return span;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                span = value;
            }
        }

        /// <summary>
        ///  音频列表，以List的格式存放的byte[]类型,便于序列化和反序列化
        /// </summary>
        List<byte[]> audioList;

        /// <summary>
        /// Each list element is one chunk of audio bytes. The property returns and stores the list
        /// reference itself, so changes made through it affect this message. The parameterless
        /// constructor leaves it null.
        /// </summary>
        public List<byte[]> AudioList
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return audioList;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                audioList = value;
            }
        }

        /// <summary>
        /// Free-form string that no constructor fills. It stays null until the property is set.
        /// </summary>
        string tag;
        public string Tag
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return tag;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                tag = value;
            }
        }

        /// <summary>
        /// The contract serializer creates the message this way before it sets the properties.
        /// </summary>
        public AudioMessage()
        {
        }

        /// <summary>
        /// Every field is first given a default, and then id, creator, span and audioList are
        /// overwritten with the arguments, so Tag alone ends up null. A null creator or audio
        /// argument is stored as null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AudioMessage(int id, string creator, int span, List<byte[]> audio)
        {
            this.id = 0;
            this.creator = "";
            this.span = 0;
            audioList = null;
            tag = null;
            this.id = id;
            this.creator = creator;
            this.span = span;
            audioList = audio;
        }

        /// <summary>
        ///  （仅限库内部使用）通知音频消息对象：开始播放
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void RaisePlayStarted()
        {
            // Handlers run synchronously on the calling thread, in subscription order. An
            // exception thrown by a handler propagates to the caller and skips the handlers after
            // it.
            if (playStartedEvent != null)
            {
                playStartedEvent(this);
            }
        }

        /// <summary>
        ///  （仅限库内部使用）通知音频消息对象：播放完成
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void RaisePlayFinished()
        {
            // Called when playback ends normally; handlers receive this message, so one handler
            // can serve many messages and tell them apart by GetUniqueID.
            if (playFinishedEvent != null)
            {
                playFinishedEvent(this);
            }
        }

        /// <summary>
        ///  （仅限库内部使用）通知音频消息对象：被中断了
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void RaisePlayInterrupted()
        {
            // Fires PlayInterrupted under the same null check and synchronous invocation as the
            // other two Raise methods.
            if (playInterruptedEvent != null)
            {
                playInterruptedEvent(this);
            }
        }

        /// <summary>
        ///  获取一个唯一代表AudioMessage对象的字符串
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetUniqueID()
        {
            // Example: CreatorID "u1" with ID 7 gives "u1-7". A null CreatorID concatenates as an
            // empty string, giving "-7".
            return this.CreatorID + "-" + this.ID.ToString();
        }
    }
}
