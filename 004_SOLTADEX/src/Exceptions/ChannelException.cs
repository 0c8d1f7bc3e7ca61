/*
 * Defines the exception raised for communication channel faults; it can be created with or without
 * a message, which goes to System.Exception.
 */
using System;
using System.Runtime.CompilerServices;

namespace Exceptions
{
    class ChannelException:System.Exception
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
 public ChannelException():base()
        {
			
		}
        [MethodImpl(MethodImplOptions.NoInlining)]
 public ChannelException(string message):base(message)
        {

        }
    }



    
}
