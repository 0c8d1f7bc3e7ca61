/*
 * Disposable object set up by Initialize with an integer handle.
 */
using System;

namespace Initialization
{
    interface IInitializable : IDisposable
    {
        //初始化
        void Initialize(int handle);
    }
}
