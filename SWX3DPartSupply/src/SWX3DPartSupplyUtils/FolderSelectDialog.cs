namespace SWX3DPartSupplyUtils
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Asks for a folder with the Windows Forms folder dialog. It opens on
    /// InitialDirectory\FileName (or InitialDirectory alone); FileName is the folder chosen.
    /// </summary>
    public class FolderSelectDialog
    {
        public string Title { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; set; }

        /// <summary>
        /// True when a folder was chosen, false when the dialog was cancelled.
        /// </summary>
        public bool ShowDialog(IntPtr hWndOwner)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.SelectedPath = InitialDirectory ?? "";
                if (InitialDirectory != null && !string.IsNullOrEmpty(FileName))
                    dialog.SelectedPath = Path.Combine(InitialDirectory, FileName);

                DialogResult result = (hWndOwner == IntPtr.Zero) ? dialog.ShowDialog() : dialog.ShowDialog(new OwnerWindow(hWndOwner));
                if (result != DialogResult.OK)
                    return false;

                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }

    /// <summary>
    /// A native window handle as a Windows Forms owner.
    /// </summary>
    internal class OwnerWindow : IWin32Window
    {
        public OwnerWindow(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }
    }
}
