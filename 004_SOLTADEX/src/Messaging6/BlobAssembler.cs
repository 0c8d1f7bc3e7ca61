using System.Collections.Generic;
using System.IO;
using Messaging8;
using SOLTADEX.Communication.Plus.Application;

namespace Messaging6
{
	/// <summary>
	/// Joins the fragments of each blob a user sends; the last fragment gives the whole blob as an
	/// envelope. A user who leaves takes his unfinished blobs with him.
	/// </summary>
	internal class BlobAssembler
	{
		private Dictionary<string, MemoryStream> blobs = new Dictionary<string, MemoryStream>();

		public Envelope AddFragment(string sourceUserID, string destUserID, BlobFragmentContract fragment)
		{
			string key = sourceUserID + "\0" + fragment.BlobID;
			lock (this.blobs)
			{
				MemoryStream blob;
				if (!this.blobs.TryGetValue(key, out blob))
				{
					if (fragment.FragmentIndex != 0)
					{
						return null;
					}
					blob = new MemoryStream();
					this.blobs.Add(key, blob);
				}
				if (fragment.Fragment != null)
				{
					blob.Write(fragment.Fragment, 0, fragment.Fragment.Length);
				}
				if (!fragment.IsLast)
				{
					return null;
				}
				this.blobs.Remove(key);
				return new Envelope(sourceUserID, destUserID, fragment.InformationType, blob.ToArray());
			}
		}

		public void RemoveUser(string userID)
		{
			string prefix = userID + "\0";
			lock (this.blobs)
			{
				foreach (string key in new List<string>(this.blobs.Keys))
				{
					if (key.StartsWith(prefix))
					{
						this.blobs.Remove(key);
					}
				}
			}
		}
	}
}
