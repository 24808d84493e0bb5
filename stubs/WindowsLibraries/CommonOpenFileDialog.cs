// Stand-in for the Windows API Code Pack's CommonOpenFileDialog (Microsoft.WindowsAPICodePack.Dialogs):
// it hands on to the Windows Forms OpenFileDialog, or FolderBrowserDialog when IsFolderPicker is set.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonFileDialogFilter
    {
        public string DisplayName { get; set; }
        public string Extensions { get; set; }

        /// <summary>
        /// extensionList: "*.mp4;*.avi" or "mp4,avi".
        /// </summary>
        public CommonFileDialogFilter(string displayName, string extensionList)
        {
            DisplayName = displayName;
            Extensions = string.Join(";", extensionList.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim().StartsWith("*") ? x.Trim() : "*." + x.Trim().TrimStart('.')));
        }
    }

    public class CommonOpenFileDialog
    {
        public string Title { get; set; }
        public bool RestoreDirectory { get; set; }
        public bool Multiselect { get; set; }
        public bool IsFolderPicker { get; set; }
        public Collection<CommonFileDialogFilter> Filters { get; } = new Collection<CommonFileDialogFilter>();
        /// <summary>
        /// In this stub, FileNames is an empty array before any Ok and keeps the previous names
        /// after a Cancel. The Code Pack's FileNames throws InvalidOperationException unless the
        /// dialog closed with Ok.
        /// </summary>
        public IEnumerable<string> FileNames { get; private set; } = new string[0];

        public CommonOpenFileDialog(string name)
        {
            Title = name;
        }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                // The Forms folder dialog picks one folder even when Multiselect is set.
                using (var dialog = new FolderBrowserDialog { Description = Title })
                {
                    if (dialog.ShowDialog() != DialogResult.OK) { return CommonFileDialogResult.Cancel; }
                    FileNames = new[] { dialog.SelectedPath };
                }
            }
            else
            {
                using (var dialog = new OpenFileDialog { Title = Title, RestoreDirectory = RestoreDirectory, Multiselect = Multiselect })
                {
                    dialog.Filter = string.Join("|", Filters.Select(f => f.DisplayName + "|" + f.Extensions));
                    if (dialog.ShowDialog() != DialogResult.OK) { return CommonFileDialogResult.Cancel; }
                    FileNames = dialog.FileNames;
                }
            }
            return CommonFileDialogResult.Ok;
        }
    }
}
