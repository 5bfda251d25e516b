namespace SWX3DPartSupplyUtils
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// A task dialog (instruction, content, caption, buttons, icon) in its plainest form, a
    /// Windows Forms message box.
    /// </summary>
    public static class ManagedTaskDialog
    {
        /// <summary>
        /// The common buttons, with the task dialog's flag values.
        /// </summary>
        [Flags]
        public enum TaskDialogButtons
        {
            OK = 1,
            Cancel = 8,
            OKCancel = OK | Cancel,
        }

        public enum TaskDialogIcon
        {
            Warning,
        }

        public enum TaskDialogResponse
        {
            OK,
            Cancel,
        }

        public class TaskDialogResult
        {
            public TaskDialogResponse buttonClicked;
        }

        /// <summary>
        /// The answer is OK only when an OK button was offered and pressed; a dialog whose one
        /// button is Cancel answers Cancel however it is closed.
        /// </summary>
        public static TaskDialogResult ShowTaskDialog(IntPtr hWndOwner, string content, string instruction, string caption, TaskDialogButtons buttons, TaskDialogIcon icon)
        {
            bool hasOK = (buttons & TaskDialogButtons.OK) != 0;
            MessageBoxButtons boxButtons = (hasOK && (buttons & TaskDialogButtons.Cancel) != 0) ? MessageBoxButtons.OKCancel : MessageBoxButtons.OK;
            string text = instruction + Environment.NewLine + Environment.NewLine + content;
            DialogResult result = (hWndOwner == IntPtr.Zero)
                ? MessageBox.Show(text, caption, boxButtons, MessageBoxIcon.Warning)
                : MessageBox.Show(new OwnerWindow(hWndOwner), text, caption, boxButtons, MessageBoxIcon.Warning);

            TaskDialogResult answer = new TaskDialogResult();
            answer.buttonClicked = (hasOK && result == DialogResult.OK) ? TaskDialogResponse.OK : TaskDialogResponse.Cancel;
            return answer;
        }
    }
}
