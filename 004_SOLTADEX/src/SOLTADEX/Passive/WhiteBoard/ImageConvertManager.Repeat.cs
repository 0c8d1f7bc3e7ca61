/*
 * Converts one document file into images in an output folder and reflects the progress on a panel.
 * Initialzie must run first: it stores the panel, logger and factory, and hooks panel disposal so
 * that an unfinished conversion is cancelled. Start checks the file, gets a converter for the
 * file's extension, wires that converter's progress, success and failure events to the handlers
 * below, and runs the conversion on a pool task. Both outcomes end in ConvertCompleted with the
 * file name.
 */
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using Resources;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// 图片转换的管理
    /// </summary>
	public class ImageConvertManager
    {
        #region 字段
		private IImageConvertPanel myPanel;
		private string fileName;
        private string filePath;
        private string outputDir;
        private IImageConverterFactory factory;
        /// <summary>
        /// Stays null until Start gets a converter from the factory; myPanel_Disposed relies on
        /// that null to skip cancelling.
        /// </summary>
        private IImageConverter convertor;
        private IAgileLogger logger;
        #endregion

        #region 事件
        /// <summary>
        /// 事件：转换完成时触发。string：文件名
        /// </summary>
		public event CbGeneric<string, bool> ConvertCompleted;
        #endregion

        /// <summary>
        /// Start uses the panel and factory without null checks, so this must be called first. A
        /// null factory becomes EmptyImageConverterFactory, and every Start then fails with a
        /// message.
        /// </summary>
        public void Initialzie(IImageConvertPanel panel, IImageConverterFactory factory, IAgileLogger logger)
		{
			this.myPanel = panel;
            this.myPanel.Disposed += new CbGeneric(myPanel_Disposed);
			this.factory = factory ?? new EmptyImageConverterFactory();
			this.logger = logger;
        }

        private void myPanel_Disposed()
        {
            if (this.convertor != null)
            {
                //如果图片的转换尚未结束而用户就关闭了白板，在这里终止转换。
                this.convertor.Cancel();
            }
        }

        /// <summary>
        /// Returns true once the task is queued, not when conversion ends; the result arrives later
        /// through ConvertCompleted. Returns false after a message box when the file is missing or
        /// no converter exists for its extension.
        /// </summary>
        public bool Start(string filePath, string outputDir)
        {
            bool success = false;
            this.filePath = filePath;
            this.outputDir = outputDir;
            this.fileName = FileHelper.GetFileNameNoPath(filePath);
            if (!File.Exists(this.filePath))
            {
                this.myPanel.ShowMessageBox(ResourceStringDecoder.DecodeResourceString(12930));
                return false;
            }

            String extendName = FileHelper.GetExtendName(filePath);
            // The converter is chosen only by extension, e.g. "a.pdf" asks the factory for
            // whatever it maps to "pdf"; a null result stops here.
            this.convertor = this.factory.CreateImageConverter(extendName);
            if (this.convertor == null)
            {
                this.myPanel.ShowMessageBox(ResourceStringDecoder.DecodeResourceString(12946));
                return false;
            }

            // Handlers are attached before the task starts, so progress or results raised early
            // are not lost.
            this.convertor.ProgressChanged += OnConvertProgressChanged;
            this.convertor.ConvertSucceed += OnConvertSucceed;
            this.convertor.ConvertFailed += OnConvertFailed;

            if (!Directory.Exists(outputDir))
            {
                Directory.CreateDirectory(outputDir);
            }

            this.myPanel.OnProgressChanged(0, 1);  //先给进度条一个0，这样能够拿到进度条的最大值。
            this.myPanel.ShowTipMessage(ResourceStringDecoder.DecodeResourceString(12970), true);
            this.myPanel.SetVisiable(true);

            // The handlers below may run on this pool thread rather than the caller's.
            Task.Run(() =>
            {
                try
                {
                    this.convertor.ConvertToImage(this.filePath, this.outputDir);
                }
                catch (Exception e)
                {
                    logger.Log(e, ResourceStringDecoder.DecodeResourceString(12986), ErrorLevel.Standard);
                    // A thrown exception goes down the same path as a ConvertFailed event, so
                    // ConvertCompleted still fires with false.
                    OnConvertFailed(e.Message);
                }
            });

            success = true;
            return success;

		}

        #region 转换发生的事件
        private void OnConvertProgressChanged(int cur, int total)
        {
            this.myPanel.OnProgressChanged(cur, total);

        }

        private void OnConvertFailed(string errorInfo)
        {
            this.logger.LogWithTime(string.Format(ResourceStringDecoder.DecodeResourceString(13094), this.fileName, errorInfo));
            this.myPanel.ShowTipMessage(ResourceStringDecoder.DecodeResourceString(13134), false);

            if (this.ConvertCompleted != null)
            {
                this.ConvertCompleted(this.fileName, false);
            }
        }

        private void OnConvertSucceed()
        {
            this.myPanel.ShowTipMessage(ResourceStringDecoder.DecodeResourceString(13152), false);

            if (this.ConvertCompleted != null)
            {
                this.ConvertCompleted(this.fileName, true);
            }

            // Blocks whichever thread raised the success event for two seconds, keeping the tip on
            // screen before the panel is hidden.
            Thread.Sleep(2000);

            this.myPanel.SetVisiable(false);
        }
        #endregion
    }
}
