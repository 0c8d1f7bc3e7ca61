/*
 * Turns a derived class's public int properties from offsets into message type keys placed above
 * StartKey, and records the highest key so Contains can test whether a message type falls in that
 * range. Initialize must run after StartKey is set, or Contains compares against a MaxKeyValue of
 * zero.
 */
using System;
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Core {
	public abstract class BaseMessageTypeRoom : MessageTypeBase {
		private int startKey;
		public int StartKey {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {return startKey;} [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]set {startKey=value;} }

		private int maxKeyValue;
		public int MaxKeyValue {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get {return maxKeyValue;} }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public virtual void Initialize() {
			// Starting at StartKey keeps the range one key wide when no property qualifies.
			maxKeyValue=this.StartKey;
			Type t=this.GetType();
			System.Reflection.PropertyInfo[] properties= t.GetProperties(System.Reflection.BindingFlags.Instance|System.Reflection.BindingFlags.Public);
			foreach(System.Reflection.PropertyInfo p in properties)
			{
                if (!p.CanWrite || p.PropertyType != typeof(int) || p.Name == "MaxKeyValue") continue;
				int v=(int)p.GetValue(this,null);
				// Each offset v becomes StartKey+v; with StartKey 100, a property holding 3
				// becomes 103.
				int newValue=StartKey+v;
				if(newValue>maxKeyValue) maxKeyValue=newValue;
				p.SetValue(this,newValue,null);
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public  virtual bool Contains(int messageType) {
			return messageType>=this.StartKey&&messageType<=this.MaxKeyValue;
		}

		/// <summary>
		/// Returns a new empty list on each read unless overridden.
		/// </summary>
		public virtual IList<int> PushKeyList {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]get{return new List<int>();}}
	}
}
