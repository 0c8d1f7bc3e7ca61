using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ESBasic.ObjectManagement.Managers;
namespace KeyCounting {
internal class KeyCounter {
private ESBasic.ObjectManagement.Managers.SafeDictionary<string, int> keyCounts;
private string currentKey;
private List<string> keys;
public KeyCounter (string currentKey) {
this.currentKey=currentKey;
this.keyCounts=new ESBasic.ObjectManagement.Managers.SafeDictionary<string, int>();
this.keys=new List<string>();
}
[MethodImpl(MethodImplOptions.NoInlining)]
[SpecialName]
public System.Collections.Generic.List<string> Keys ()  {
return keys;
}
[MethodImpl(MethodImplOptions.NoInlining)]
[SpecialName]
public int KeyCount ()  {
return keys.Count;
}
[MethodImpl(MethodImplOptions.NoInlining)]
[SpecialName]
public int GetCurrentKeyIndex ()  {
// Count-1 when the current key is held, else Count; three keys with the current one present give
// 2.
var containsCurrent=keyCounts.Contains(currentKey);
int index;
if(containsCurrent) {
index=keys.Count-1;
} else {
index=keys.Count;
}
return index;
}
[MethodImpl(MethodImplOptions.NoInlining)]
public string GetNextKey ()  {
// First key other than the current one; null if there is none.
foreach(var key in keys) {
var isOther=currentKey!=key;
if(!isOther) {
continue;
}
return key;
}
return null;
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void Increment (System.String key) {
int count=keyCounts.Get(key);
count++;
keyCounts.Add(key,count);
// Refreshed so Keys and KeyCount include a newly added key.
keys=keyCounts.GetKeyList();
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void Decrement (System.String key) {
int count=keyCounts.Get(key);
count--;
// At zero or below the key is dropped; above that only the count changes, so the key list needs no
// refresh.
var isZero=count<=0;
if(!isZero) {
keyCounts.Add(key,count);
return;
}
keyCounts.Remove(key);
keys=keyCounts.GetKeyList();
}
[MethodImpl(MethodImplOptions.NoInlining)]
public bool IsEmpty ()  {
return keyCounts.Count==0;
}
[MethodImpl(MethodImplOptions.NoInlining)]
public void Clear ()  {
keyCounts.Clear();
keys=keyCounts.GetKeyList();
}
[MethodImpl(MethodImplOptions.NoInlining)]
public bool ContainsCurrentKey ()  {
return keyCounts.Contains(currentKey);
}
[MethodImpl(MethodImplOptions.NoInlining)]
public bool ContainsKey (System.String key)  {
return keyCounts.Contains(key);
}
}
}
