/*
 * Declares two callback shapes: one receives an exception, response bytes and a caller tag, and
 * the other receives a success flag and the same kind of tag.
 */
using ESBasic;
using SOLTADEX;
using SOLTADEX.Communication;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Engine;
using SOLTADEX.Communication.Platform.Core;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.FileTransceiver;
using System;

namespace SOLTADEX.Communication.Plus.Application
{
    public delegate void CallbackHandler(Exception ee, byte[] response, object tag);

    public delegate void ResultHandler(bool succeed, object tag);
}
