// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
namespace ESBasic
{
	public delegate void CbGeneric();
	public delegate void CbGeneric<T1>(T1 a1);
	public delegate void CbGeneric<T1, T2>(T1 a1, T2 a2);
	public delegate void CbGeneric<T1, T2, T3>(T1 a1, T2 a2, T3 a3);
	public delegate void CbGeneric<T1, T2, T3, T4>(T1 a1, T2 a2, T3 a3, T4 a4);
	public delegate void CbGeneric<T1, T2, T3, T4, T5>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5);
	public delegate void CbGeneric<T1, T2, T3, T4, T5, T6>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6);
	public delegate void CbGeneric<T1, T2, T3, T4, T5, T6, T7>(T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7);
	public delegate void CbSimpleInt(int val);
}
