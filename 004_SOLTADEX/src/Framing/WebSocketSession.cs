using System;
using Sessions;
using ESBasic;
using System.Collections.Generic;
using System.Net;
using System.IO;
using BuildInfo;
using daIgsm7GGwqK3N72hLj;
using JLngtHHZ1F59MZGIV8W;
using l5BZ1K7oLA57dfTLcRg;
using SOLTADEX.Communication.Basic;
using Payloads;
using TyrUnbt5vNGYHMI8HG5;

namespace Framing
{
    /// <summary>
    /// 增加WebSocket的数据结构的处理。
    /// </summary>
    internal sealed class WebSocketSession : ClientSession
    {
        #region 构造方法 ===========================================================

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="networkStream"></param>
        /// <param name="maxPackSize"></param>
        /// <param name="initReceivingBufferSize"></param>
        /// <param name="remoteEndPoint"></param>
        /// <param name="onDisconnected"></param>
        /// <param name="remoteSessionId"></param>
        public WebSocketSession(Stream networkStream,
            int maxPackSize,
            int initReceivingBufferSize,
            IPEndPoint remoteEndPoint,
            CbGeneric<AsyncOperation, Message> onDisconnected,
            int remoteSessionId)
            : base(networkStream, remoteEndPoint, onDisconnected, remoteSessionId)
        {
            ReceivingBufferSize = 10240;
            _maxPackSize = maxPackSize;
            _initReceivingBufferSize = initReceivingBufferSize;
            _frames = new List<byte[]>();
            _receivingBuffer = new byte[ReceivingBufferSize];
        }

        #endregion 构造方法

        #region 接收缓冲属性 ===============================================

        /// <summary>
        /// 接收数据的Buffer大小
        /// </summary>
        private int ReceivingBufferSize;

        /// <summary>
        /// 最大包尺寸
        /// </summary>
        private int _maxPackSize;

        /// <summary>
        /// 初始接收数据的缓冲区大小
        /// </summary>
        private int _initReceivingBufferSize;

        /// <summary>
        /// 已接收数据的长度
        /// </summary>
        private int _receivedLength;

        /// <summary>
        /// 接收的数据
        /// </summary>
        private byte[] _receivingBuffer;

        /// <summary>
        /// 判断是否包含ws的指标.
        /// </summary>
        private bool? _bIncludeWS = null;

        /// <summary>
        /// 判断是否已收到关闭帧.
        /// </summary>
        private bool _doingHandle = false;

        /// <summary>
        /// 用于记录ws类型协议下数据帧聚合
        /// </summary>
        private List<byte[]> _frames;

        /// <summary>
        /// Total payload length of the fragments held in _frames.
        /// </summary>
        private long _framesLength;

        /// <summary>
        /// 判断包是否含ws.
        /// </summary>
        /// <returns>bool?</returns>
        public bool? GetWebSocketState()
        {
            return _bIncludeWS;
        }

        /// <summary>
        /// 设置是否包含ws.
        /// </summary>
        /// <param name="value">Bool?</param>
        public void SetWebSocketState(bool? value)
        {
            _bIncludeWS = value;
        }

        /// <summary>
        /// 判断是否已收到关闭帧.
        /// </summary>
        /// <returns>bool</returns>
        public bool GetHandshakeComplete()
        {
            return _doingHandle;
        }

        /// <summary>
        /// 接收数据的缓冲Buffer
        /// </summary>
        public byte[] GetBuffer()
        {
            return _receivingBuffer;
        }

        /// <summary>
        /// 已接收数据的长度
        /// </summary>
        public int GetUsedCount()
        {
            return _receivedLength;
        }

        /// <summary>
        /// 剩余没有使用的空间
        /// </summary>
        public int GetReceivingBufferRemainSize()
        {
            return _receivingBuffer.Length - _receivedLength;
        }

        /// <summary>
        /// 增加已接收数据的长度
        /// </summary>
        /// <param name="count">新收到的字节数</param>
        public void Advance(int count)
        {
            _receivedLength += count;
        }

        /// <summary>
        /// 从当前包中截取一个包
        /// </summary>
        /// <returns></returns>
        public MessageBuffer ReceiveFrame()
        {
            if (!_bIncludeWS.HasValue)
            {
                string handShake = TextEncoding.AXxx6uima3t().NsVBiu8ApjB(_receivingBuffer, 0, _receivedLength);
                if (handShake.Length == 1)
                    return null;
                _bIncludeWS = handShake.ToLower().Contains("ws");
                if (_bIncludeWS.Value)
                {
                    //回复握手.
                    ReportBuilder builder = new ReportBuilder(handShake);
                    _receivedLength = 0;
                    byte[] response = TextEncoding.AXxx6uima3t().WdTBiprDyNr(builder.BuildSummary());
                    GetStream().Write(response, 0, response.Length);
                    return null;
                }
            }
            //加入WebSocket的操作.
            if (_bIncludeWS.Value)
            {
                while (true)
                {
                    int frameLength = 0;
                    Packet frame = Packet.Parse(_receivingBuffer, _receivedLength, out frameLength);
                    if (frame == null)
                        return null;
                    //关闭帧.
                    if (frame.Header.kGvxGaKgxbP() == 8)
                    {
                        _doingHandle = true;
                        return null;
                    }
                    RemoveReceived(frameLength);
                    if (!frame.Header.Kl9xGmMZAVn())
                    {
                        //还有后续帧
                        byte[] payload = frame.GetPayload();
                        _frames.Add(payload);
                        _framesLength += payload.Length;
                        // The fragments of one message are held to the same limit as a whole packet.
                        if (_framesLength > _maxPackSize)
                        {
                            throw new InvalidDataException("Invalid packet length.");
                        }
                        continue;
                    }
                    _frames.Add(frame.GetPayload());
                    break;
                }
                byte[] data = null;
                if (_frames.Count == 1)
                {
                    data = _frames[0];
                }
                else
                {
                    int totalLength = 0;
                    for (int i = 0; i < _frames.Count; i++)
                    {
                        totalLength += _frames[i].Length;
                    }
                    data = new byte[totalLength];
                    int offset = 0;
                    for (int i = 0; i < _frames.Count; i++)
                    {
                        Buffer.BlockCopy(_frames[i], 0, data, offset, _frames[i].Length);
                        offset += _frames[i].Length;
                    }
                }
                _frames.Clear();
                _framesLength = 0;
                BeaconMessageType wsHead = BeaconMessageType.Parse(data, 0);
                if (wsHead.GetClientType() != ClientType.WxSocket)
                {
                    wsHead.SetClientType(ClientType.WebSocket);
                }
                OnBufferConsumed();
                MessageBuffer webSocketPack =
                    new MessageBuffer((BeaconMessageType)wsHead, data, wsHead.lhJBiKG33L1(), GetRemoteEndPoint());
                return webSocketPack;
            }
            //接收到的数据不足包头
            if (_receivedLength < _initReceivingBufferSize)
                return null;
            BeaconMessageType head = BeaconMessageType.Parse(_receivingBuffer, 0);
            int bodyLength = head.GetBodyLength();
            int headLength = head.lhJBiKG33L1();
            if (bodyLength < 0
                || headLength < 0
                || (long)_initReceivingBufferSize + bodyLength > _maxPackSize
                || (long)headLength + bodyLength > _maxPackSize)
            {
                throw new InvalidDataException("Invalid packet length.");
            }
            if (bodyLength == 0)
            {
                if (_receivedLength < headLength)
                    return null;
                RemoveReceived(headLength);
                return new MessageBuffer((BeaconMessageType)head, (DataBuffer)null, GetRemoteEndPoint());
            }
            //判断包是否完整.
            if (_receivedLength < (long)_initReceivingBufferSize + bodyLength
                || _receivedLength < (long)headLength + bodyLength)
                return null;
            //根据包头返回包.
            byte[] body = new byte[bodyLength];
            Buffer.BlockCopy(_receivingBuffer, headLength,
                body, 0, bodyLength);
            RemoveReceived(headLength + bodyLength);
            OnBufferConsumed();
            MessageBuffer webPack =
                new MessageBuffer((BeaconMessageType)head, body, 0, GetRemoteEndPoint());
            return webPack;
        }

        /// <summary>
        /// 将已经读取过的数据移出缓冲，后面的数据拷贝到首部
        /// </summary>
        /// <param name="count">已读取的字节数</param>
        private void RemoveReceived(int count)
        {
            if (_receivedLength != count)
            {
                Buffer.BlockCopy(_receivingBuffer, count, _receivingBuffer, 0, _receivedLength - count);
            }
            _receivedLength -= count;
        }

        /// <summary>
        /// 进行协议和一些操作码的处理.
        /// </summary>
        /// <param name="structure">数据结构</param>
        public override void DecodeFrame(ref byte[] structure)
        {
            if (_bIncludeWS.HasValue
                && _bIncludeWS.Value)
            {
                //进行WebSocket的处理.
                Packet bobj = new Packet(structure, true);
                structure = bobj.ToBytes();
            }
        }

        /// <summary>
        /// 制作WebSocket包.
        /// </summary>
        /// <param name="structure">数据包</param>
        /// <returns>Lits of bytes</returns>
        public override List<byte[]> SplitFrames(byte[] structure)
        {
            if (_bIncludeWS.HasValue
                && _bIncludeWS.Value)
            {
                List<byte[]> pieceList = new List<byte[]>();
                int mPaySize = 20480;
                int byteToSend = structure.Length;
                if (byteToSend <= mPaySize)
                {
                    Packet bobj = new Packet(structure, true);
                    byte[] packet = bobj.ToBytes();
                    pieceList.Add(packet);
                    return pieceList;
                }
                int offset = 0;
                while (byteToSend > 0)
                {
                    int tag = offset == 0 ? 2 : 0;
                    int needCopyByte = byteToSend >= mPaySize ? mPaySize : byteToSend;
                    byte[] payLoad = new byte[needCopyByte];
                    Buffer.BlockCopy(structure, offset, payLoad, 0, needCopyByte);
                    offset += needCopyByte;
                    byteToSend = structure.Length - offset;
                    bool fin = byteToSend <= 0;
                    Packet bobj = new Packet(payLoad, (sbyte)tag, fin);
                    byte[] packet = bobj.ToBytes();
                    pieceList.Add(packet);
                }
                return pieceList;
            }
            else
            {
                return new List<byte[]>() { structure };
            }
        }

        /// <summary>
        /// 检测接收缓存是否已满且无法再扩展
        /// </summary>
        public bool HasCompleteFrame()
        {
            bool existIntactPackage = false;
            if (_receivedLength >= _receivingBuffer.Length)
            {
                if (_receivingBuffer.Length >= _maxPackSize && _receivingBuffer.Length == _receivedLength)
                {
                    existIntactPackage = true;
                }
                else
                {
                    bool needAddBuffer = EnsureCapacity();
                    existIntactPackage = !needAddBuffer;
                }
            }
            return existIntactPackage;
        }

        /// <summary>
        /// 判断缓冲区是否已达到最大包尺寸
        /// </summary>
        /// <returns></returns>
        private bool ReachedMaxPackSize()
        {
            return _receivingBuffer.Length >= _maxPackSize;
        }

        /// <summary>
        /// 扩展BUFFER，返回是否扩展成功
        /// </summary>
        /// <returns></returns>
        public bool EnsureCapacity()
        {
            bool needAddBuffer = true;
            if (ReachedMaxPackSize())
            {
                needAddBuffer = false;
                return needAddBuffer;
            }
            else
            {
                int newReceivingBufferLen = _receivingBuffer.Length * 2;
                if (newReceivingBufferLen > _maxPackSize)
                    newReceivingBufferLen = _maxPackSize;
                byte[] newReceivingBuffer = new byte[newReceivingBufferLen];
                //将以前接收的数据拷贝到新的数组
                Buffer.BlockCopy(_receivingBuffer, 0, newReceivingBuffer, 0, _receivingBuffer.Length);
                _receivingBuffer = newReceivingBuffer;
                return needAddBuffer;
            }
        }

        private void OnBufferConsumed()
        {
        }

        /// <summary>
        /// 清空缓冲区
        /// </summary>
        public void ClearBuffer()
        {
            _receivedLength = 0;
        }

        #endregion 接收缓冲属性
    }
}
