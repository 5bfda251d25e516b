namespace SWX3DPartSupply
{
    using System;

    /// <summary>
    /// What DownloadManager reports when a download is over. The index is kept as text, the form
    /// in which the download block of the page is named.
    /// </summary>
    public class DownloadDoneEventArgs : EventArgs
    {
        public DownloadDoneEventArgs(string file, DownloadStatus status, int index, DownloadErrorInfo errorInfo, CommandMode operation, string configName)
        {
            DownloadFile = file;
            DownloadStatus = status;
            IndexNo = index.ToString();
            ErrorInfo = errorInfo;
            Operation = operation;
            this.configName = configName;
        }

        /// <summary>
        /// Settable: a file converted to a native document after the download points here at the
        /// converted file.
        /// </summary>
        public string DownloadFile { get; set; }
        public DownloadStatus DownloadStatus { get; }
        public string IndexNo { get; }
        public DownloadErrorInfo ErrorInfo { get; }
        public CommandMode Operation { get; }
        public string configName { get; }
    }

    /// <summary>
    /// What PartSupplyEventHandler.Downloaded hands on: a ready file and what to do with it.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs(string fileName, CommandMode mode, string indexNo, string configName)
        {
            FileName = fileName;
            Mode = mode;
            IndexNo = indexNo;
            this.configName = configName;
        }

        public string FileName { get; }
        public CommandMode Mode { get; }
        public string IndexNo { get; }
        public string configName { get; }
    }

    /// <summary>
    /// Argument of PartSupplyEventHandler.CurrentEnvironment; it carries no data.
    /// </summary>
    public class CurrentEnvArgs : EventArgs
    {
    }
}
