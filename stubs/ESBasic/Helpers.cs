// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using ESBasic.Loggers;

namespace ESBasic.Helpers
{
	public static class FileHelper
	{
		public static char GetFilePathSeparatorChar()
		{
			return Path.DirectorySeparatorChar;
		}

		public static char GetFilePathSeparatorCharOpposite()
		{
			return Path.DirectorySeparatorChar == '/' ? '\\' : '/';
		}

		/// <summary>
		/// The file name after the last '/' or '\', whichever platform wrote the path.
		/// </summary>
		public static string GetFileNameNoPath(string filePath)
		{
			if (filePath == null)
			{
				return null;
			}
			int index = filePath.LastIndexOfAny(new char[] { '/', '\\' });
			return index < 0 ? filePath : filePath.Substring(index + 1);
		}

		/// <summary>
		/// The extension with its dot, e.g. ".png"; empty when there is none.
		/// </summary>
		public static string GetExtendName(string filePath)
		{
			string name = GetFileNameNoPath(filePath);
			int index = name == null ? -1 : name.LastIndexOf('.');
			return index < 0 ? string.Empty : name.Substring(index);
		}

		/// <summary>
		/// The directory part of a file path, without a trailing separator.
		/// </summary>
		public static string GetFileDirectory(string filePath)
		{
			return Path.GetDirectoryName(filePath);
		}

		/// <summary>
		/// Creates the directory that will hold the given file path.
		/// </summary>
		public static void EnsureDirectoryExist(string filePath)
		{
			string dir = Path.GetDirectoryName(filePath);
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
		}

		public static void DeleteFile(string filePath)
		{
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
		}

		public static void DeleteDirectory(string dirPath)
		{
			if (Directory.Exists(dirPath))
			{
				Directory.Delete(dirPath, true);
			}
		}

		public static ulong GetFileSize(string filePath)
		{
			return (ulong)new FileInfo(filePath).Length;
		}

		/// <summary>
		/// The total size of every file below the directory.
		/// </summary>
		public static ulong GetDirectorySize(string dirPath)
		{
			ulong total = 0;
			if (!Directory.Exists(dirPath))
			{
				return total;
			}
			foreach (string file in Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories))
			{
				total += (ulong)new FileInfo(file).Length;
			}
			return total;
		}

		/// <summary>
		/// Every file below the directory, as paths relative to it.
		/// </summary>
		public static List<string> GetOffspringFiles(string dirPath)
		{
			List<string> list = new List<string>();
			if (!Directory.Exists(dirPath))
			{
				return list;
			}
			foreach (string file in Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories))
			{
				list.Add(Path.GetRelativePath(dirPath, file));
			}
			return list;
		}

		/// <summary>
		/// Reads exactly count bytes from the stream into buff at offset (fewer only at the end of the stream).
		/// </summary>
		public static void ReadFileData(Stream stream, byte[] buff, int count, int offset)
		{
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(buff, offset + read, count - read);
				if (n <= 0)
				{
					break;
				}
				read += n;
			}
		}
	}

	public static class PublicHelper
	{
		/// <summary>
		/// A byte count as text in B, KB, MB or GB, e.g. 2048 gives "2 KB".
		/// </summary>
		public static string GetSizeString(ulong size)
		{
			string[] units = { "B", "KB", "MB", "GB", "TB" };
			double value = size;
			int unit = 0;
			while (value >= 1024 && unit < units.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			return (unit == 0 ? value.ToString("0") : value.ToString("0.##")) + " " + units[unit];
		}
	}

	public static class StringHelper
	{
		/// <summary>
		/// The strings joined with the separator between them.
		/// </summary>
		public static string ContactString(string separator, params string[] strs)
		{
			return strs == null ? string.Empty : string.Join(separator, strs);
		}
	}

	public static class TypeHelper
	{
		/// <summary>
		/// The type's name without namespace or generic arity, e.g. "List" for List&lt;int&gt;.
		/// </summary>
		public static string GetClassSimpleName(Type t)
		{
			string name = t.Name;
			int index = name.IndexOf('`');
			return index < 0 ? name : name.Substring(0, index);
		}

		/// <summary>
		/// "FullName,AssemblyName", which GetTypeByRegularName reads back.
		/// </summary>
		public static string GetTypeRegularName(Type t)
		{
			return t.FullName + "," + t.Assembly.GetName().Name;
		}

		public static Type GetTypeByRegularName(string regularName)
		{
			Type type = Type.GetType(regularName, false);
			if (type != null)
			{
				return type;
			}
			int index = regularName.LastIndexOf(',');
			string fullName = index < 0 ? regularName : regularName.Substring(0, index).Trim();
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = asm.GetType(fullName, false);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}
	}

	public static class ReflectionHelper
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static object GetProperty(object obj, string propertyName)
		{
			PropertyInfo pro = obj.GetType().GetProperty(propertyName, Flags);
			if (pro == null)
			{
				throw new MissingMemberException(obj.GetType().FullName, propertyName);
			}
			return pro.GetValue(obj, null);
		}

		public static void SetProperty(object obj, string propertyName, object val)
		{
			PropertyInfo pro = obj.GetType().GetProperty(propertyName, Flags);
			if (pro == null)
			{
				throw new MissingMemberException(obj.GetType().FullName, propertyName);
			}
			pro.SetValue(obj, val, null);
		}
	}

	public static class EventHelper
	{
		/// <summary>
		/// Calls each handler of the event on the thread pool; a handler's exception goes to the logger.
		/// </summary>
		public static void SpringEventSafelyAsyn<T1>(IAgileLogger logger, string eventPath, CbGeneric<T1> theEvent, T1 a1)
		{
			EventSafeTrigger.Spring(logger, eventPath, theEvent, h => ((CbGeneric<T1>)h)(a1), true);
		}

		public static void SpringEventSafelyAsyn<T1, T2>(IAgileLogger logger, string eventPath, CbGeneric<T1, T2> theEvent, T1 a1, T2 a2)
		{
			EventSafeTrigger.Spring(logger, eventPath, theEvent, h => ((CbGeneric<T1, T2>)h)(a1, a2), true);
		}
	}

	/// <summary>
	/// Raises an event handler by handler, so one failing handler neither stops the others nor the caller;
	/// each failure is written to AgileLogger.
	/// </summary>
	public class EventSafeTrigger
	{
		public IAgileLogger AgileLogger { get; set; }

		public void Action(string eventPath, CbGeneric theEvent)
		{
			Spring(this.AgileLogger, eventPath, theEvent, h => ((CbGeneric)h)(), false);
		}

		public void Action<T1>(string eventPath, CbGeneric<T1> theEvent, T1 a1)
		{
			Spring(this.AgileLogger, eventPath, theEvent, h => ((CbGeneric<T1>)h)(a1), false);
		}

		public void Action<T1, T2>(string eventPath, CbGeneric<T1, T2> theEvent, T1 a1, T2 a2)
		{
			Spring(this.AgileLogger, eventPath, theEvent, h => ((CbGeneric<T1, T2>)h)(a1, a2), false);
		}

		public void ActionAsyn(string eventPath, CbGeneric theEvent)
		{
			Spring(this.AgileLogger, eventPath, theEvent, h => ((CbGeneric)h)(), true);
		}

		public void ActionAsyn<T1>(string eventPath, CbGeneric<T1> theEvent, T1 a1)
		{
			Spring(this.AgileLogger, eventPath, theEvent, h => ((CbGeneric<T1>)h)(a1), true);
		}

		public void ActionAsyn<T1, T2>(string eventPath, CbGeneric<T1, T2> theEvent, T1 a1, T2 a2)
		{
			Spring(this.AgileLogger, eventPath, theEvent, h => ((CbGeneric<T1, T2>)h)(a1, a2), true);
		}

		internal static void Spring(IAgileLogger logger, string eventPath, Delegate theEvent, Action<Delegate> call, bool asyn)
		{
			if (theEvent == null)
			{
				return;
			}
			foreach (Delegate handler in theEvent.GetInvocationList())
			{
				Action run = () =>
				{
					try
					{
						call(handler);
					}
					catch (Exception ee)
					{
						if (logger != null)
						{
							logger.Log(ee, eventPath + " (" + handler.Method.DeclaringType + "." + handler.Method.Name + ")", ErrorLevel.Standard);
						}
					}
				};
				if (asyn)
				{
					Task.Run(run);
				}
				else
				{
					run();
				}
			}
		}
	}
}
