/*
 * Pairs a typed value with an untyped tag; both are set once by the constructor and only read back
 * through the two getters.
 */
using System.Runtime.CompilerServices;
namespace Containers
{
  internal class CallbackState<T>
  {
    private T store;
    /// <summary>
    /// Held as object, so a reader must cast it back to the type that was stored.
    /// </summary>
    private object tag;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public CallbackState(T store, object tag)
      : base()
    {
      this.store = store;
      this.tag = tag;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [SpecialName]
    public T GetStore()
    {
      return this.store;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [SpecialName]
    public object GetTag()
    {
      return this.tag;
    }
  }
}
