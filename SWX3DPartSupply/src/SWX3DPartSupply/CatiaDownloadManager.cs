namespace SWX3DPartSupply
{
    using System;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Takes over a finished download whose extracted folder holds .CATProduct or .CATPart files:
    /// the owner then reports the product (or, failing one, the part) as its downloaded file.
    /// </summary>
    public class CatiaDownloadManager
    {
        private DownloadManager mOwner;
        private bool mProcessed = false;

        public CatiaDownloadManager(string passUrl, string url, DownloadManager owner)
        {
            mOwner = owner;
        }

        public bool Processed()
        {
            return mProcessed;
        }

        /// <summary>
        /// Returns false, touching nothing, unless dir holds a .CATProduct or .CATPart file.
        /// Otherwise the owner's DownloadFile is pointed at that file, the owner raises
        /// DownloadDone through DownloadFileReady, and true tells the owner not to raise it again.
        /// </summary>
        public bool ProcessDownload(string dir)
        {
            if (!Directory.Exists(dir))
                return false;

            string[] files = Directory.GetFiles(dir);
            string mainFile = files.FirstOrDefault(f => Path.GetExtension(f).Equals(".CATProduct", StringComparison.OrdinalIgnoreCase))
                ?? files.FirstOrDefault(f => Path.GetExtension(f).Equals(".CATPart", StringComparison.OrdinalIgnoreCase));
            if (mainFile == null)
                return false;

            mOwner.DownloadFile = mainFile;
            mOwner.SetCatiaDownloadStatus(DownloadStatus.eSuccess);
            mProcessed = true;
            mOwner.DownloadFileReady();
            return true;
        }
    }
}
