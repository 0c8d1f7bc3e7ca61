using System;
using System.Collections.Generic;
using Messaging;

namespace SOLTADEX.Communication.Plus.Application
{
	/// <summary>
	/// Joins the fragments of each blob one user sends to another; when the last fragment has come and
	/// none is missing, gives the whole blob as an envelope (source, destination, information type, bytes).
	/// </summary>
	internal class BlobAssembler
	{
		private readonly Dictionary<string, SortedDictionary<int, byte[]>> blobs = new Dictionary<string, SortedDictionary<int, byte[]>>();
		// The index of each unfinished blob's last fragment, once it has come (fragments are handled on several threads, in any order).
		private readonly Dictionary<string, int> lastIndexes = new Dictionary<string, int>();

		/// <summary>
		/// Null until the blob is complete.
		/// </summary>
		public Envelope AddFragment(string sourceUserID, string destUserID, BlobFragmentContract fragment)
		{
			string key = sourceUserID + "\n" + destUserID + "\n" + fragment.BlobID;
			lock (this.blobs)
			{
				SortedDictionary<int, byte[]> parts;
				if (!this.blobs.TryGetValue(key, out parts))
				{
					parts = new SortedDictionary<int, byte[]>();
					this.blobs.Add(key, parts);
				}
				parts[fragment.FragmentIndex] = fragment.Fragment ?? new byte[0];
				if (fragment.IsLast)
				{
					this.lastIndexes[key] = fragment.FragmentIndex;
				}
				int lastIndex;
				if (!this.lastIndexes.TryGetValue(key, out lastIndex) || parts.Count != lastIndex + 1)
				{
					return null;
				}
				this.blobs.Remove(key);
				this.lastIndexes.Remove(key);
				int length = 0;
				foreach (byte[] part in parts.Values)
				{
					length += part.Length;
				}
				byte[] blob = new byte[length];
				int offset = 0;
				foreach (byte[] part in parts.Values)
				{
					Buffer.BlockCopy(part, 0, blob, offset, part.Length);
					offset += part.Length;
				}
				return new Envelope(sourceUserID, destUserID, fragment.InformationType, blob);
			}
		}

		/// <summary>
		/// Drops the unfinished blobs the user was sending (the user went offline).
		/// </summary>
		public void RemoveUser(string userID)
		{
			lock (this.blobs)
			{
				List<string> keys = new List<string>();
				foreach (string key in this.blobs.Keys)
				{
					if (key.StartsWith(userID + "\n", StringComparison.Ordinal))
					{
						keys.Add(key);
					}
				}
				foreach (string key in keys)
				{
					this.blobs.Remove(key);
					this.lastIndexes.Remove(key);
				}
			}
		}
	}
}
