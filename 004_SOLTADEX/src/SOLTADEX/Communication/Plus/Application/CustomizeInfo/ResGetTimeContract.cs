/*
 * Holds a single DateTime in its Time property. The parameterless constructor leaves Time at
 * default(DateTime), which is DateTime.MinValue.
 */
using System;

namespace SOLTADEX.Communication.Plus.Application.CustomizeInfo
{
    public class ResGetTimeContract
    {
        public ResGetTimeContract()
        {
        }

        public ResGetTimeContract(System.DateTime time)
        {
            this.Time = time;
        }

        private  System.DateTime time;

		public  System.DateTime Time
		{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get {return time;}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set {time = value;}
		}
    }
}
