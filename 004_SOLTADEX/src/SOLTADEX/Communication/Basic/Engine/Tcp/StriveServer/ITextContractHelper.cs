/*
 * Declares a text contract helper that exposes a list of byte arrays called end tokens.
 */
using System;
using System.Collections.Generic;
using ESBasic;

namespace SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer
{
    public interface ITextContractHelper
    {
        List<Byte[]> EndTokens { get; }
    }
}
