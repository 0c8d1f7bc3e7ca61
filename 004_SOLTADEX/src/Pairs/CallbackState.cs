/*
 * Pairs a typed value with an untyped caller state object; both are set once in the constructor
 * and only read afterwards.
 */
using System.Runtime.CompilerServices;

namespace Pairs
{
	class CallbackState<T>
	{
		private T first;

		/// <summary>
		/// It is kept as object, so callers must cast it back themselves.
		/// </summary>
		private object second;

		[MethodImpl(MethodImplOptions.NoInlining)]
 [SpecialName]
 public T GetFirst()
        {
			return first;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
 public CallbackState(T first, object second)
        {
			this.first = first;
			this.second = second;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
 [SpecialName]
 public object GetSecond()
        {
			return second;
		}
	}
}
