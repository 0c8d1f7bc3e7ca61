/*
 * Drives a document-to-image conversion and shows its progress on a panel. After Initialzie stores
 * the panel, factory and logger, Start validates the file, takes a converter for its extension,
 * wires the converter's events and queues ImageConvert on the thread pool. Success or failure is
 * reported as a panel tip and through ConvertCompleted(fileName, ok).
 */
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using Localization;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SOLTADEX.Passive.WhiteBoard
{
	//文档格式控制器
	public class ImageConvertManager
	{
		private IImageConvertPanel panel;
		private string fileName;
		private string filePath;
		private string outputDir;
		private IImageConverterFactory fac;
		private IImageConverter converter;
		private IAgileLogger logger;

		public event CbGeneric<string, bool> ConvertCompleted;

		/// <summary>
		/// Call before Start; it also hooks panel disposal to Panel_Disposed.
		/// </summary>
		public void Initialzie(IImageConvertPanel panel, IImageConverterFactory factory, IAgileLogger logger)
		{
			this.panel = panel;
			this.panel.Disposed += new CbGeneric(Panel_Disposed);
			this.fac = (factory ?? new EmptyImageConverterFactory());
			this.logger = logger;
		}

		private void Panel_Disposed()
		{
			if (this.converter != null)
			{
				// Closing the panel mid-conversion cancels the converter that Start created.
				this.converter.Cancel();
			}
		}

		public bool Start(string filePath, string outputDir)
		{
			this.filePath = filePath;
			this.outputDir = outputDir;
			this.fileName = FileHelper.GetFileNameNoPath(filePath);
			if (!File.Exists(this.filePath))
			{
				// Missing file: nothing is queued and no ConvertCompleted is raised.
				panel.ShowMessageBox(ResourceCipher.ReadEmbeddedString(12930));
				return false;
			}

			string extendName = FileHelper.GetExtendName(filePath);
			converter = fac.CreateImageConverter(extendName);
			if (converter == null)
			{
				panel.ShowMessageBox(ResourceCipher.ReadEmbeddedString(12946));
				return false;
			}

			converter.ProgressChanged += new CbGeneric<int, int>(converter_ProgressChanged);
			converter.ConvertSucceed += new CbGeneric(converter_ConvertSucceed);
			converter.ConvertFailed += new CbGeneric<string>(converter_ConvertFailed);
			// The output folder is created here if absent, so converters may assume it exists.
			if (!Directory.Exists(outputDir))
			{
				Directory.CreateDirectory(outputDir);
			}

			panel.OnProgressChanged(0, 1);
			panel.ShowTipMessage(ResourceCipher.ReadEmbeddedString(12970), true);
			panel.SetVisiable(true);
			// Start returns true as soon as this is queued; success is known only from
			// ConvertCompleted.
			Task.Run(new Action(ImageConvert));
			return true;
		}

		private void ImageConvert()
		{
			try
			{
				converter.ConvertToImage(filePath, outputDir);
			}
			catch (Exception ex)
			{
				logger.Log(ex, ResourceCipher.ReadEmbeddedString(12986), ErrorLevel.Standard);
				// Exceptions are logged and then reported exactly like a converter failure event.
				converter_ConvertFailed(ex.Message);
			}
		}

		private void converter_ProgressChanged(int count, int total)
		{
			panel.OnProgressChanged(count, total);
		}

		private void converter_ConvertFailed(string error)
		{
			logger.LogWithTime(string.Format(ResourceCipher.ReadEmbeddedString(13094), fileName, error));
			panel.ShowTipMessage(ResourceCipher.ReadEmbeddedString(13134), false);
			if (ConvertCompleted != null)
			{
				ConvertCompleted(fileName, false);
			}
		}

		private void converter_ConvertSucceed()
		{
			panel.ShowTipMessage(ResourceCipher.ReadEmbeddedString(13152), false);
			if (ConvertCompleted != null)
			{
				ConvertCompleted(fileName, true);
			}
			// Holds the raising thread for two seconds before the panel is hidden.
			Thread.Sleep(2000);
			panel.SetVisiable(false);
		}
	}
}
