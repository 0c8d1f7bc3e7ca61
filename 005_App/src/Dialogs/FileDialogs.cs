/*
 * Wraps the CPF open and save file dialogs in two static helpers that set up a dialog and return
 * the task from its ShowAsync call for the caller to await. Any exception while building or
 * showing a dialog is shown in a message box, and the method then returns null instead of a task,
 * so callers must check for null before awaiting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CPF.Controls;
using ESBasic.Helpers;
namespace Dialogs
{
    /// <summary>
    /// 使用CPF定制
    /// </summary>
    class FileDialogs
    {   
        /// <summary>
        /// 选择文件，文件后缀,xls,txt...
        /// </summary>
        public static Task<string[]> PickFileAsync(Window owner, string title, string[] filters)
        {
            Task<string[]> result;
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                // Only one file can be picked, but the task still yields an array as returned by
                // the dialog.
                openFileDialog.AllowMultiple = false;
                if (filters != null)
                {
                    FileDialogFilter item = new FileDialogFilter
                    {
                        Name = "文件"
                    };
                    // Extensions are joined with a semicolon. When filters is null, no
                    // filter is set and all files are listed.
                    string extensions = StringHelper.ContactString(";", filters);
                    item.Extensions = extensions;
                    openFileDialog.Filters = new List<FileDialogFilter>
                    {
                        item
                    };
                }
                if (!string.IsNullOrEmpty(title))
                {
                    openFileDialog.Title = title;
                }
                // The task is returned unawaited, so only exceptions thrown synchronously reach
                // the catch below; a failure that surfaces through the task is not handled here.
                result = openFileDialog.ShowAsync(owner);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, null, null);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// 保存文件对话框
        /// </summary>
        public static Task<string> SaveFileAsync(Window owner, string title, string filePath = null)
        {
            Task<string> result;
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                if (!string.IsNullOrEmpty(title))
                {
                    saveFileDialog.Title = title;
                }
                if (!string.IsNullOrEmpty(filePath))
                {
                    // filePath is reduced with FileHelper.GetFileNameNoPath before it becomes the
                    // suggested name; a null or empty filePath leaves the dialog's default.
                    filePath = FileHelper.GetFileNameNoPath(filePath);
                    saveFileDialog.InitialFileName = filePath;
                }
                result = saveFileDialog.ShowAsync(owner);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, null, null);
                result = null;
            }
            return result;
        }

    }
}
