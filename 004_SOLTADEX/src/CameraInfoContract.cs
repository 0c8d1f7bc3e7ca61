/*
 * Holds a camera's video frame size, an output flag and a MachineType value as settable
 * properties, set through the two-argument constructor or afterwards through the setters.
 */
using System.Drawing; using System.Runtime.CompilerServices; namespace SOLTADEX.Passive.Video {
/// <summary>
/// The two-argument constructor leaves MachineType at its default value, and each accessor is
/// marked NoInlining so the JIT never inlines it.
/// </summary>
public class CameraInfoContract{public CameraInfoContract(){}public CameraInfoContract(Size videoSize,bool output){this.VideoSize=videoSize;this.Output=output;}public Size VideoSize{[MethodImpl(MethodImplOptions.NoInlining)]get;[MethodImpl(MethodImplOptions.NoInlining)]set;}public bool Output{[MethodImpl(MethodImplOptions.NoInlining)]get;[MethodImpl(MethodImplOptions.NoInlining)]set;}public MachineType MachineType{[MethodImpl(MethodImplOptions.NoInlining)]get;[MethodImpl(MethodImplOptions.NoInlining)]set;}}}
