// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.IO;
using System.Text;

namespace ESBasic.Loggers
{
	public enum ErrorLevel
	{
		Standard = 0,
		Normal,
		High,
		Serious
	}

	public interface IAgileLogger
	{
		void Log(Exception ee, string errorPath, ErrorLevel level);

		void Log(string errorType, string msg, string location, ErrorLevel level);

		void LogWithTime(string msg);
	}

	public interface ISecurityLogger
	{
		void Log(string userID, string source, string msg, string comment);
	}

	/// <summary>
	/// A logger that drops everything.
	/// </summary>
	public class EmptyAgileLogger : IAgileLogger
	{
		public void Log(Exception ee, string errorPath, ErrorLevel level)
		{
		}

		public void Log(string errorType, string msg, string location, ErrorLevel level)
		{
		}

		public void LogWithTime(string msg)
		{
		}
	}

	/// <summary>
	/// Appends timestamped entries to a text file, creating its directory. When the file reaches
	/// MaxLength4ChangeFile bytes it is renamed with a time suffix and a new file is started.
	/// </summary>
	public class FileAgileLogger : IAgileLogger, ISecurityLogger
	{
		private readonly string filePath;
		private readonly object locker = new object();

		public FileAgileLogger(string filePath)
		{
			this.filePath = filePath;
			this.MaxLength4ChangeFile = long.MaxValue;
		}

		public long MaxLength4ChangeFile { get; set; }

		public void Log(Exception ee, string errorPath, ErrorLevel level)
		{
			this.Write(string.Format("[{0}] {1}{2}{3}", level, errorPath, Environment.NewLine, ee));
		}

		public void Log(string errorType, string msg, string location, ErrorLevel level)
		{
			this.Write(string.Format("[{0}] {1} : {2} (at {3})", level, errorType, msg, location));
		}

		public void LogWithTime(string msg)
		{
			this.Write(msg);
		}

		public void Log(string userID, string source, string msg, string comment)
		{
			this.Write(string.Format("{0} {1} {2} {3}", userID, source, msg, comment));
		}

		private void Write(string text)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + text + Environment.NewLine;
			lock (this.locker)
			{
				try
				{
					string dir = Path.GetDirectoryName(Path.GetFullPath(this.filePath));
					if (!string.IsNullOrEmpty(dir))
					{
						Directory.CreateDirectory(dir);
					}
					FileInfo info = new FileInfo(this.filePath);
					if (info.Exists && info.Length >= this.MaxLength4ChangeFile)
					{
						string backup = Path.Combine(dir, Path.GetFileNameWithoutExtension(this.filePath) + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Path.GetExtension(this.filePath));
						File.Move(this.filePath, backup);
					}
					File.AppendAllText(this.filePath, line, new UTF8Encoding(false));
				}
				catch (IOException)
				{
					// A log line that cannot be written is dropped; logging never breaks the caller.
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}
	}
}
