/*
 * Lets the user choose a download folder and checks that it is writable, then downloads each
 * requested file and tracks it until the host can open, insert or replace it. The folder is kept
 * in the current user's registry. getVerifiedDownloadPath checks it with an ACL scan and a real
 * test write, and uses dialogs to ask for another folder when the check fails. Each accepted
 * request gets a DownloadManager, which is stored in a static map under a random id. The same id
 * names the request's block in the native download window, and that block is driven by JavaScript
 * strings sent through SWMarketplaceAddin.dll. When a manager reports DownloadDone, the handler
 * wired for its CommandMode updates the block. If the file was downloaded, the handler may also
 * convert it and write a PNG preview through the SolidWorks API, then raise Downloaded.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Threading;
using System.Web.Script.Serialization;
using SWX3DPartSupply.Lang;
using System.Windows.Forms;
using System.Text;
using SWX3DPartSupplyUtils;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Policy;
using System.Security;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Diagnostics;

namespace SWX3DPartSupply
{
    public class PartSupplyEventHandler : UserControl
    {
        /// <summary>
        /// Entry points of the native add-in that owns the download manager window. Strings cross
        /// as BSTRs. EvalJavaScript runs its argument as script inside that window, which is how
        /// AddDownloadBlock and updateDownloadBlock create and change download blocks.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static bool SWPartSupplyDownloadManager_ShowWindow();

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static bool SWPartSupplyDownloadManager_HideWindow();

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static bool SWPartSupplyDownloadManager_EvalJavaScript([MarshalAs(UnmanagedType.BStr)] string iEvalStr);

        /// <summary>
        /// Fills a caller-supplied StringBuilder with the window's HTML folder;
        /// getPngPreviewPathName gives it a capacity of 4096 characters.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static bool SWPartSupplyDownloadManager_GetHtmlFolder(System.Text.StringBuilder oFolder);

        /// <summary>
        /// The returned language string is handed to LangResourceManager.Initialize in the
        /// constructor, so every localized dialog text below depends on it.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern static string GetPlatformCurrentLanguage();

        /// <summary>
        /// Decides in getCookieStr whether cookies come from the native browser or from
        /// CookieManager.
        /// </summary>
        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        extern static bool IsSWCEFBrowser();

        [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern static string GetCEFBRowserCookies([MarshalAs(UnmanagedType.BStr)] string iUrl);


        public delegate void DownloadEventHandler(object sender, DownloadEventArgs e);

        /// <summary>
        /// Raised only through doDownload. Subscribers receive the file path, mode, block id and
        /// configuration name, and perform the actual open, insert or replace.
        /// </summary>
        public event DownloadEventHandler Downloaded;
        LangResourceManager iLocalizedResMgr = LangResourceManager.Instance;

        /// <summary>
        /// Static, so every instance shares one set of active downloads. Keys are the ids from
        /// getUniqueDownloadId, which double as block ids in the window and as PNG file names in
        /// getPngPreview.
        /// </summary>
        static private SortedDictionary<int, DownloadManager> currentDownloads = new SortedDictionary<int, DownloadManager>();

        /// <summary>
        /// getPngPreview calls this without a null check, so it must be assigned before any
        /// download completes with eSuccess.
        /// </summary>
        public GetSWAPP getApp = null;

        private bool mDlControlsActive = false;
        private bool mDebugModeOn = false;
        private string mOriginalFolder = "";
        private CurrentEnvArgs mEnvironment = new CurrentEnvArgs();
        public delegate void GetEnvironmentHandler(object sender, CurrentEnvArgs e);
        public event GetEnvironmentHandler CurrentEnvironment;

        public delegate SolidWorks.Interop.sldworks.ISldWorks GetSWAPP();

        /// <summary>
        /// Next() returns only non-negative values, which leaves -1 free as the failure result of
        /// getUniqueDownloadId.
        /// </summary>
        System.Random downloadIdGenerator = new System.Random();

        /// <summary>
        /// Initializes the shared resource manager with the host's language before any localized
        /// string is requested.
        /// </summary>
        public PartSupplyEventHandler()
        {
            string sLanguage = PartSupplyEventHandler.GetPlatformCurrentLanguage();

            this.iLocalizedResMgr.Initialize(sLanguage);
        }

        static public string GetAppLocation()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// Static, so at most one getVerifiedDownloadPath dialog sequence runs at a time across all
        /// instances.
        /// </summary>
        private static object verifyDownloadPathLock = new object();

        /// <summary>
        /// mDlControlsActive records the last requested state; cancelDownload and
        /// partSupplyClearDownloads hide the window through this method.
        /// </summary>
        public void showDlControls(bool bShow)
        {
            if (bShow == true)
            {
                SWPartSupplyDownloadManager_ShowWindow();
                mDlControlsActive = true;
            }
            else
            {
                SWPartSupplyDownloadManager_HideWindow();
                mDlControlsActive = false;
            }
        }

        /// <summary>
        /// Returns null when the key or the value is missing, and also when the value is an empty
        /// string, so callers test only for null.
        /// </summary>
        public String getDownloadFolderLocation()
        {
            string location = null;

            var path = @"SOFTWARE\SolidWorks\PartSupply";

            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {
                if (key != null)
                {
                    Object val = key.GetValue("PartSupplyDownloadLocation");
                    if (val != null)
                    {
                        // The value is expected to be a string; a value of another registry type
                        // makes this cast throw.
                        location = (string)val;
                        if (location == "")
                        {
                            location = null;
                        }
                    }
                }
            }

            return location;
        }

        /// <summary>
        /// get the my work location from registry
        /// </summary>
        /// <returns>my work location</returns>
        public String getMyWorkLocation()
        {
            string location = null;

            // Same pattern as getDownloadFolderLocation, read from a different vendor key: a
            // missing key, a missing value or an empty value all give null.
            var path = @"SOFTWARE\Tellenix Systemes\SolidWorksPDM\Servers\3DEXPERIENCE\Settings";

            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {
                if (key != null)
                {
                    Object val = key.GetValue("LastMyWork");
                    if (val != null)
                    {
                        location = (string)val;
                        if (location == "")
                        {
                            location = null;
                        }
                    }
                }
            }

            return location;
        }

        /// <summary>
        /// Pure delegation to the static DownloadManager helper.
        /// </summary>
        public string getUniqueFname(string path, string fname)
        {
            return DownloadManager.getUniqueFname(path, fname);
        }

        /// <summary>
        /// Null or empty input is ignored. CreateSubKey creates the key when it is missing, so the
        /// first save works on a fresh profile.
        /// </summary>
        public void setDownloadFolderLocation(String downloadLocation)
        {
            if ((downloadLocation != null) && (downloadLocation.Length > 0))
            {
                var path = @"SOFTWARE\SolidWorks\PartSupply";
                using (var key = Registry.CurrentUser.CreateSubKey(path))
                {
                    if (key != null)
                    {
                        key.SetValue("PartSupplyDownloadLocation", downloadLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Results of getFolderAccessRights: eOk means the folder was actually written to, eDenied
        /// means no write right or a failed write, and eInvalid means a missing folder or a
        /// malformed path.
        /// </summary>
        private enum folderAccess { eOk, eDenied, eInvalid };

        /// <summary>
        /// Gets its result in two stages: a permission check against the AppDomain, then a real
        /// write. Any failure on the way leaves the initial eDenied in place.
        /// </summary>
        folderAccess WriteAccessTest(string filename)
        {
            folderAccess access = folderAccess.eDenied;

            // Checks code-access permission for the write first. If the AppDomain lacks it,
            // eDenied is returned without touching the disk.
            PermissionSet permSet = new PermissionSet(PermissionState.None);
            FileIOPermission writePermission = new FileIOPermission(FileIOPermissionAccess.Write, filename);
            permSet.AddPermission(writePermission);

            if (permSet.IsSubsetOf(AppDomain.CurrentDomain.PermissionSet))
            {
                try
                {
                    // FileMode.Create overwrites any existing file of this name. The file is then
                    // deleted, so a user file called SWWriteTest.txt in the folder would be lost.
                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                    {
                        using (TextWriter tw = new StreamWriter(fs))
                        {
                            tw.WriteLine("sometext");
                            // The stream is closed before File.Delete so that the open handle does
                            // not block deletion. Only after both succeed is eOk set.
                            fs.Close();
                            File.Delete(filename);

                            access = folderAccess.eOk;
                        }

                    }
                }
                catch (Exception)
                {
                    //Folder is Read-Only
                }

            }

            return access;
        }

        /// <summary>
        /// Returns eInvalid only when the directory does not exist or its path is malformed, and
        /// eDenied when its ACL cannot be read. Otherwise the ACL must hold at least one Allow rule
        /// that grants every Write bit, and no Deny rule that covers them. Even then a real file is
        /// written, because ACL rules alone do not prove the current user can write there.
        /// </summary>
        folderAccess getFolderAccessRights(string dir)
        {
            bool isListed = false;
            bool isDenied = false;

            DirectorySecurity dirSecurity = null;

            try
            {
                dirSecurity = Directory.GetAccessControl(dir);
            }
            catch (DirectoryNotFoundException)
            {
                return folderAccess.eInvalid;
            }
            catch (UnauthorizedAccessException)
            {
                return folderAccess.eDenied;
            }
            catch (ArgumentException)
            {
                return folderAccess.eInvalid;
            }
            if (dirSecurity == null)
            {
                return (folderAccess.eDenied);
            }

            // Includes both explicit and inherited rules, expressed as SIDs, so rules inherited
            // from parent folders count as well.
            AuthorizationRuleCollection acl = dirSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
            if (acl == null)
            {
                return (folderAccess.eDenied);
            }

            // Rules for every identity count, not only the current user's. Example: Allow Write
            // for Users together with Deny Write for Guests sets both flags and gives eDenied. A
            // rule that carries only some of the Write bits is ignored.
            foreach (FileSystemAccessRule ace in acl)
            {
                if ((FileSystemRights.Write & ace.FileSystemRights) == FileSystemRights.Write)
                {
                    if (ace.AccessControlType == AccessControlType.Allow)
                    {
                        isListed = true;
                    }
                    else if (ace.AccessControlType == AccessControlType.Deny)
                    {
                        isDenied = true;
                    }
                }
            }

            if (isListed && !isDenied)
            {
                // The test file goes directly inside dir; its outcome, eOk or eDenied, becomes the
                // result.
                return WriteAccessTest(dir + "\\SWWriteTest.txt");
            }
            else
            {
                return (folderAccess.eDenied);
            }
        }

        /// <summary>
        /// Cookies for appUrl come from the host's embedded browser when the native check says it
        /// is in use, and otherwise from CookieManager.
        /// </summary>
        public static string getCookieStr(string appUrl) {
            string cookieStr = "";

            if (PartSupplyEventHandler.IsSWCEFBrowser() == true)
            {
                cookieStr = PartSupplyEventHandler.GetCEFBRowserCookies(appUrl);
            }
            else
            {
                CookieManager cookies = new CookieManager();
                cookieStr = cookies.GetURLCookies(appUrl);
            }

            return cookieStr;
        }

        /// <summary>
        /// The dialog opens in the parent of dir with dir's own name filled in (a drive root, which
        /// has no parent, in itself). Returns null when the dialog is cancelled.
        /// </summary>
        public string selectDownloadFolder(string dir = null)
        {
            string folder = null;
            string selectPath = null;

            if (dir != null)
                selectPath = dir;

            SWX3DPartSupplyUtils.FolderSelectDialog fsd = new SWX3DPartSupplyUtils.FolderSelectDialog();
            fsd.Title = "Please choose a download location";

            if (selectPath != null)
            {
                // Example: "D:\Parts\Bolts" opens in "D:\Parts" with "Bolts" filled in. "D:\" has
                // no parent, so GetParent returns null and the dialog opens in "D:\" itself.
                DirectoryInfo dInfo = Directory.GetParent(selectPath) ?? new DirectoryInfo(selectPath);
                fsd.InitialDirectory = dInfo.FullName;
                fsd.FileName = new DirectoryInfo(selectPath).Name;
            }
            else
            {
                fsd.InitialDirectory = selectPath;
            }

            // FileName holds the chosen path only when the dialog returns true. Otherwise folder
            // stays null.
            if (fsd.ShowDialog(IntPtr.Zero))
            {
                folder = fsd.FileName;
            }

            return folder;
        }

        /// <summary>
        /// Uses folderPathIn when it is given, and the registry location otherwise. Returns it at
        /// once if it is writable. If not, a warning is shown; OK opens the folder picker and
        /// Cancel returns null. A folder picked and accepted is saved to the registry before it is
        /// returned.
        /// </summary>
        public string getVerifiedDownloadPath(string folderPathIn = null)
        {
            lock (PartSupplyEventHandler.verifyDownloadPathLock)
            {
                string folder = null;
                if (folderPathIn != null)
                {
                    folder = folderPathIn;
                }
                else
                {
                    folder = getDownloadFolderLocation();
                }

                string lastInvalidFolder = null;
                string lastSelectedFolder = null;

                if (folder != null)
                {
                    // eDenied keeps the rejected folder as the picker's starting point. eInvalid
                    // and the no-folder case leave lastInvalidFolder null, so the picker opens
                    // without a preset path.
                    folderAccess fAccess = getFolderAccessRights(folder);
                    if (fAccess == folderAccess.eOk)
                    {
                        return folder;
                    }
                    else if (fAccess == folderAccess.eDenied)
                    {
                        var downloadPathDeniedWindow = ManagedTaskDialog.ShowTaskDialog(IntPtr.Zero,
                                                                                   iLocalizedResMgr.GetString("msgDownloadPathAccessDeniedCont"),
                                                                                   iLocalizedResMgr.GetString("msgDownloadPathAccessDeniedInstr"),
                                                                                   iLocalizedResMgr.GetString("msgDownloadPathAccessDeniedCap"),
                                                                                   ManagedTaskDialog.TaskDialogButtons.OKCancel,
                                                                                   ManagedTaskDialog.TaskDialogIcon.Warning);
                        if ((downloadPathDeniedWindow != null) && (downloadPathDeniedWindow.buttonClicked != ManagedTaskDialog.TaskDialogResponse.Cancel))
                        {
                            lastInvalidFolder = folder;
                        }
                        else
                        {
                            // lastSelectedFolder is still null here, so cancelling the first
                            // warning returns null and nothing is downloaded.
                            return (lastSelectedFolder);
                        }
                    }
                    else if (fAccess == folderAccess.eInvalid)
                    {
                        var invalidFolderWindow = ManagedTaskDialog.ShowTaskDialog(IntPtr.Zero,
                            iLocalizedResMgr.GetString("msgInvalidDownloadPathCont"),
                            iLocalizedResMgr.GetString("msgInvalidDownloadPathInstr"),
                            iLocalizedResMgr.GetString("msgInvalidDownloadPathCap"),
                            ManagedTaskDialog.TaskDialogButtons.OKCancel,
                            ManagedTaskDialog.TaskDialogIcon.Warning);
                        // Unlike the eDenied branch, OK here does not set lastInvalidFolder.
                        if ((invalidFolderWindow == null) || (invalidFolderWindow.buttonClicked == ManagedTaskDialog.TaskDialogResponse.Cancel))
                        {
                            return (lastSelectedFolder);
                        }
                    }
                }
                else
                {
                    var defaultDownloadFolderWindow = ManagedTaskDialog.ShowTaskDialog(IntPtr.Zero,
                            iLocalizedResMgr.GetString("msgNoDownloadPathCont"),
                            iLocalizedResMgr.GetString("msgNoDownloadPathInstr"),
                            iLocalizedResMgr.GetString("msgNoDownloadPathCap"),
                            ManagedTaskDialog.TaskDialogButtons.OKCancel, ManagedTaskDialog.TaskDialogIcon.Warning);
                    // folder is null in this branch, so lastInvalidFolder stays null.
                    if ((defaultDownloadFolderWindow != null) && (defaultDownloadFolderWindow.buttonClicked != ManagedTaskDialog.TaskDialogResponse.Cancel))
                    {
                        lastInvalidFolder = folder;
                    }
                    else
                    {
                        return (lastSelectedFolder);
                    }           
                }

                bool loopForFolder = false;

                // Repeats only while the picked folder is eDenied and the user keeps choosing OK.
                // Each repeat opens the picker at the folder that was just rejected.
                do
                {
                    loopForFolder = false;
                    folder = selectDownloadFolder(lastInvalidFolder);
                    lastSelectedFolder = folder;
                    {
                        // A cancelled picker gives null, which ends the loop; the null is then
                        // returned and nothing is saved.
                        if (folder != null)
                        {
                            // Only eDenied repeats the picker. A folder that checks as eOk or
                            // eInvalid leaves the loop and is saved below.
                            if (getFolderAccessRights(folder) == folderAccess.eDenied)
                            {
                                loopForFolder = true;
                                lastInvalidFolder = folder;

                                var permError = ManagedTaskDialog.ShowTaskDialog(IntPtr.Zero,
                                                    iLocalizedResMgr.GetString("msgDownloadPathAccessDeniedCont"),
                                                    iLocalizedResMgr.GetString("msgDownloadPathAccessDeniedInstr"),
                                                    iLocalizedResMgr.GetString("msgDownloadPathAccessDeniedCap"),
                                                    ManagedTaskDialog.TaskDialogButtons.OKCancel,
                                                    ManagedTaskDialog.TaskDialogIcon.Warning);
                                if ((permError != null) && (permError.buttonClicked != ManagedTaskDialog.TaskDialogResponse.Cancel))
                                {
                                    //do nothing;
                                }
                                else
                                {
                                    // lastSelectedFolder is the folder that was just denied, so
                                    // Cancel here returns it without saving it to the registry.
                                    return (lastSelectedFolder);
                                }
                            }
                        }
                    }
                }
                while (loopForFolder == true);


                // Only a folder that left the picker loop gets here, and it replaces the stored
                // default location.
                if (folder != null)
                {
                    setDownloadFolderLocation(folder);
                }

                return folder;
            }
        }

        /// <summary>
        /// Raises Downloaded only when at least one subscriber is attached; otherwise the
        /// completion is dropped.
        /// </summary>
        void doDownload(String fileName, CommandMode eMode, String indexNo, String configName)
        {
            if (Downloaded != null)
            {
                Downloaded(this, new DownloadEventArgs(fileName, eMode, indexNo, configName));
            }
        }


        /// <summary>
        /// FileReady event handler for Download operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FileReadyHandlerForDownload(object sender, DownloadDoneEventArgs e)
        {
            // Download-only requests just refresh their block; Downloaded is not raised.
            updateDownloadBlock(e);
        }

        /// <summary>
        /// Pushes a fixed eSuccess event with index 123 through the insert handler. Unless 123 is a
        /// key in currentDownloads, getPngPreview finds nothing and no preview is made.
        /// </summary>
        public void testInsert()
        {
            DownloadDoneEventArgs e = new DownloadDoneEventArgs(@"C:\Users\sampleuser\Downloads\d-5-12-8-11_part\d-5-12-8-11.SLDPRT"
                                                                , DownloadStatus.eSuccess, 123, DownloadErrorInfo.eNoErrorInformation, CommandMode.eOpen, "");
            FileReadyHandlerForInsert(this, e);
        }

        public void testReplace()
        {
            DownloadDoneEventArgs e = new DownloadDoneEventArgs(@"C:\Users\sampleuser\Downloads\d-5-12-8-11_part\d-5-12-8-11.SLDPRT"
                                                                , DownloadStatus.eSuccess, 123, DownloadErrorInfo.eNoErrorInformation, CommandMode.eOpen, "");
            FileReadyHandlerForReplace(this, e);
        }

        /// <summary>
        /// FileReady event handler for Open operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FileReadyHandlerForOpen(object sender, DownloadDoneEventArgs e)
        {
            // The block is updated first. getPngPreview, called from inside updateDownloadBlock,
            // may convert the file and change e.DownloadFile, and doDownload then passes on the
            // converted path.
            updateDownloadBlock(e);
            if (e.DownloadStatus == DownloadStatus.eSuccess)
            {
                doDownload(e.DownloadFile, CommandMode.eOpen, e.IndexNo, e.configName);
            }
        }

        /// <summary>
        /// FileReady event handler for Insert operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FileReadyHandlerForInsert(object sender, DownloadDoneEventArgs e)
        {
            updateDownloadBlock(e);
            if (e.DownloadStatus == DownloadStatus.eSuccess)
            {
                doDownload(e.DownloadFile, CommandMode.eInsert, e.IndexNo, e.configName);
            }
        }

        /// <summary>
        /// FileReady event handler for Replace operation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FileReadyHandlerForReplace(object sender, DownloadDoneEventArgs e)
        {
            updateDownloadBlock(e);
            if (e.DownloadStatus == DownloadStatus.eSuccess)
            {
                doDownload(e.DownloadFile, CommandMode.eReplace, e.IndexNo, e.configName);
            }
        }

        /// <summary>
        /// FileReady event handler for local operations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FileReadyHandlerForLocalOperation(object sender, DownloadDoneEventArgs e)
        {
            // Local operations have no download block, so the event is raised straight away,
            // whatever the status.
            doDownload(e.DownloadFile, e.Operation, e.IndexNo, e.configName);
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted JavaScript string literal.
        /// </summary>
        private static string escapeJsString(string value)
        {
            if (value == null)
                return value;
            // Backslashes are doubled before quotes are escaped; in the reverse order, the
            // backslash added before a quote would be doubled as well. Example: C:\it's becomes
            // C:\\it\'s.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public async Task<int> AddDownloadBlock(String id, String strName, String configName)
        {
            // The file name is taken while the path still has backslashes. Then all backslashes
            // become forward slashes, for example "A\B" gives fileName "B" and strName "A/B".
            String fileName = System.IO.Path.GetFileName(strName);
            strName = strName.Replace(@"\", "/");

            // id comes from getUniqueDownloadId as decimal digits, so only the text arguments go
            // through escapeJsString.
            SWPartSupplyDownloadManager_EvalJavaScript("addDownloadBlock('" + id + "','" + escapeJsString(strName) + "','" + escapeJsString(fileName) + "','" + escapeJsString(configName) + "');");

            // Nothing is awaited, so the method finishes synchronously and always returns 1.
            return 1;
        }

        string getDownloadErrorInformation(DownloadErrorInfo errorInfo)
        {
            string errorStr = "";
            // Each known error maps to a localized message key; any other value, including
            // eNoErrorInformation, gives msgUnknownError.
            switch (errorInfo)
            {
                case DownloadErrorInfo.eServerError:
                    errorStr = iLocalizedResMgr.GetString("msgServerError");
                    break;
                case DownloadErrorInfo.eServerUnreachable:
                    errorStr = iLocalizedResMgr.GetString("msgServerUnreachable");
                    break;
                case DownloadErrorInfo.eUnableToCreateOutFile:
                    errorStr = iLocalizedResMgr.GetString("msgFileError");
                    break;
                case DownloadErrorInfo.eBadDownloadUrl:
                    errorStr = iLocalizedResMgr.GetString("msgURLError");
                    break;
                case DownloadErrorInfo.eBadCookie:
                    errorStr = iLocalizedResMgr.GetString("msgCookieError");
                    break;
                default:
                    errorStr = iLocalizedResMgr.GetString("msgUnknownError");
                    break;
            }
            return (errorStr);
        }

        /// <summary>
        /// Handles event when a download is over (whether if it has succeeded or failed)
        /// </summary>
        private void updateDownloadBlock(DownloadDoneEventArgs e)
        {
            DownloadStatus status = e.DownloadStatus;

            string iIndexNo = e.IndexNo;
            string sToolTip = "";

            // The tooltip is filled only when the manager reported an error; it is shown only in
            // the failure branch below.
            if (e.ErrorInfo != DownloadErrorInfo.eNoErrorInformation)
            {
                sToolTip = this.getDownloadErrorInformation(e.ErrorInfo);
            }

            // Any status other than eSuccess or eCancelled is shown as Failed.
            string statusName = "Failed";
            if (status == DownloadStatus.eSuccess)
            {
                statusName = "Done";
            }
            else if (status == DownloadStatus.eCancelled)
            {
                statusName = "Cancelled";
            }

            string dwFile = System.IO.Path.GetFileName(e.DownloadFile);
            string filePath = e.DownloadFile.Replace(@"\", "/");

            System.Text.StringBuilder buffer = new System.Text.StringBuilder();

            if (status == DownloadStatus.eSuccess)
            {
                string fileType = "";
                string iExt = System.IO.Path.GetExtension(dwFile);
                // The extension test ignores case. Files other than .sldprt and .sldasm get an
                // empty type, including files that getPngPreview converts.
                if (".sldprt" == iExt.ToLower())
                {
                    fileType = "part";
                }
                else if (".sldasm" == iExt.ToLower())
                {
                    fileType = "assembly";
                }
                // The script is built from the path as it is before getPngPreview runs, so a
                // converted file name reaches the Downloaded event but not this block.
                buffer.AppendLine("updateDwnldBlock('" + iIndexNo + "','" + statusName + "','" + escapeJsString(filePath) + "','" + escapeJsString(dwFile) + @"','" + fileType + "','');");

                //this runs within the file read ready event handler from the downloader.  Modifying the downloaded file while
                //the download is not complete may cause issues
                getPngPreview(e, iIndexNo);
            }
            else
            {
                // Failed and cancelled blocks get an empty type, and the localized error text as
                // the last argument.
                buffer.AppendLine("updateDwnldBlock('" + iIndexNo + "','" + statusName + "','" + escapeJsString(filePath) + "','" + escapeJsString(dwFile) + @"','','" + escapeJsString(sToolTip) + "');");
            }

            SWPartSupplyDownloadManager_EvalJavaScript(buffer.ToString());
        }

        /// <summary>
        /// (external) Cancels a current download.
        /// </summary>
        /// <param name="index">Index number of the download link</param>
        public void cancelDownload(int index)
        {
            // An unknown index is ignored. Removing the last active download hides the window.
            if (currentDownloads.ContainsKey(index))
            {
                currentDownloads[index].cancelDownload();

                currentDownloads.Remove(index);

                if (currentDownloads.Count == 0)
                {
                    showDlControls(false);
                }

            }
        }

        /// <summary>
        /// (external)
        /// </summary>
        public void partSupplyClearDownloads()
        {
            // Only drops the map entries and hides the window; cancelDownload is not called on the
            // managers.
            currentDownloads.Clear();
            showDlControls(false);
        }


        public void openInExplorer(String path)
        {
            String winPath = path.Replace("/", @"\");

            // Slashes are turned back into backslashes; nothing happens unless the path names an
            // existing file.
            if (!File.Exists(winPath))
            {
                return;
            }

            // Explorer's /select switch opens the containing folder with the file highlighted; the
            // quotes keep paths with spaces in one argument.
            String arguments = "/select, \"" + winPath + "\"";
            System.Diagnostics.Process.Start("explorer.exe", arguments);
        }

        /// <summary>
        /// Generates a random id for the download if it is close to 20 tries without finding a valid id
        /// return -1
        /// </summary>
        /// <returns></returns>
        private int getUniqueDownloadId()
        {
            int id = downloadIdGenerator.Next();
            int tries = 0;
            // After the first collision it redraws; once tries passes 20, that is after 21
            // redraws, it gives up with -1.
            while (currentDownloads.ContainsKey(id))
            {
                id = downloadIdGenerator.Next();
                tries++;

                if (tries > 20)
                {
                    id = -1;
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// Gets the path to where the preview images will be downloaded. It is in the user's directory for easier write privilages.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static string getPngPreviewPathName(string id)
        {
            // Example: id "42" gives "<html folder>\42.png", so each preview sits beside the
            // window's HTML under its block id.
            System.Text.StringBuilder folder = new System.Text.StringBuilder(4096);
            SWPartSupplyDownloadManager_GetHtmlFolder(folder);
            return folder.ToString() + '\\' + id + @".png";
        }

        private SolidWorks.Interop.sldworks.ModelDoc2 ImportFileOnBackground(ref SolidWorks.Interop.sldworks.ISldWorks iSwApp, ref string iDocName, ref int iDocType
                                                                     , int iOptions, string iConfig, ref int errors, ref int warnings, DownloadDoneEventArgs e)
        {
            SolidWorks.Interop.sldworks.ModelDoc2 iModel = null;

            // Only files whose type is still swDocNONE are imported, and not for download-only
            // requests.
            if (iDocType == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocNONE && e.Operation != CommandMode.eDownloadOnly)
            {
                // The active document is saved before LoadFile4 so that it can be reactivated
                // after the import.
                SolidWorks.Interop.sldworks.ModelDoc2 currentDoc = iSwApp.ActiveDoc;

                iModel = iSwApp.LoadFile4(iDocName, "r", null, ref errors);

                if (iModel != null)
                {
                    // The extension is replaced to match the loaded type. Example:
                    // "c:\p\bolt.step" that loads as a part becomes "c:\p\bolt.sldprt". This is
                    // the name SaveAs4 writes to in getPngPreview.
                    iDocType = iModel.GetType();
                    if (iDocType == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocPART)
                    {
                        int len = System.IO.Path.GetExtension(iDocName).Length;
                        iDocName = iDocName.Substring(0, iDocName.Length - len);
                        iDocName = iDocName + ".sldprt";
                    }
                    else if (iDocType == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY)
                    {
                        int len = System.IO.Path.GetExtension(iDocName).Length;
                        iDocName = iDocName.Substring(0, iDocName.Length - len);
                        iDocName = iDocName + ".sldasm";
                    }
                    else if (iDocType == (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocDRAWING)
                    {
                        int len = System.IO.Path.GetExtension(iDocName).Length;
                        iDocName = iDocName.Substring(0, iDocName.Length - len);
                        iDocName = iDocName + ".slddrw";
                    }
                }

                if (currentDoc != null)
                {
                    // For Open the imported model is meant to stay in front; for the other modes
                    // the previous document is brought back.
                    if (e.Operation != CommandMode.eOpen)
                    {
                        int flags = 0;

                        iSwApp.ActivateDoc2(currentDoc.GetTitle(), true, ref flags);
                    }
                }

            }

            return iModel;
        }

        /// <summary>
        /// Saves a .png file from the file at downloadedFileLocation
        /// </summary>
        /// <param name="id"></param>
        public string getPngPreview(DownloadDoneEventArgs e, string id)
        {
            string previewPath = null;
            int idAsInt = 0;
            // A non-numeric id, or an id with no entry in currentDownloads, makes the method
            // return null without a preview.
            if (Int32.TryParse(id, out idAsInt))
            {
                if (currentDownloads.ContainsKey(idAsInt))
                {
                    // The path is lowercased, so the converted file, e.DownloadFile and the
                    // preview lookup all use the lowercase form.
                    string downloadedFileLocation = currentDownloads[idAsInt].DownloadFile.ToLower();
                    if (System.IO.File.Exists(downloadedFileLocation))
                    {
                        var iSwApp = getApp();                       

                        string fileExtension = System.IO.Path.GetExtension(downloadedFileLocation);
                        // Native .sldprt, .sldasm and .slddrw files are previewed as they are. Any
                        // other extension is first imported and saved as a native file next to the
                        // original.
                        if (".sldprt" != fileExtension.ToLower()
                            && ".sldasm" != fileExtension.ToLower()
                            && ".slddrw" != fileExtension.ToLower())
                        {
                            int errors = 0;
                            int warnings = 0;
                            int iDocType = (int)SolidWorks.Interop.swconst.swDocumentTypes_e.swDocNONE;
                            SolidWorks.Interop.sldworks.ModelDoc2 iModel = ImportFileOnBackground(ref iSwApp, ref downloadedFileLocation, ref iDocType
                                                                                          , (int)SolidWorks.Interop.swconst.swOpenDocOptions_e.swOpenDocOptions_Silent
                                                                                          , "", ref errors, ref warnings, e);
                            if (iModel != null)
                            {
                                // On success, e.DownloadFile points to the native copy, which
                                // callers later pass to Downloaded. If the import fails, the
                                // preview is still attempted on the original file.
                                iModel.SaveAs4(downloadedFileLocation, (int)SolidWorks.Interop.swconst.swSaveAsVersion_e.swSaveAsCurrentVersion,
                                    (int)SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent, ref errors, ref warnings);
                                e.DownloadFile = downloadedFileLocation;
                            }
                        }

                        string downloadImage = getPngPreviewPathName(id);

                        // Asks SolidWorks for the preview of the "Default" configuration. A null
                        // result leaves previewPath null and no PNG is written.
                        stdole.IPictureDisp displayDib = iSwApp.GetPreviewBitmap(downloadedFileLocation, "Default");
                        if (displayDib != null)
                        {
                            using (System.Drawing.Image img = IPictureDispHost.GetPictureFromIPicture(displayDib))
                            {
                                img.Save(downloadImage);
                            }

                            previewPath = downloadImage;
                        }
                    }
                }
            }

            return previewPath;
        }

        /// <summary>
        /// Handles the insert, replace, open, downloadonly user operations by making new webrequests towards a download stream.
        /// This is often called by External programs rather than the JS UI controls
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="passUrl"></param>
        /// <param name="downloadUrl"></param>

        public async void handlePartSupplyOperation(CommandMode operation, String passUrl, String downloadUrl)
        {
            // This is async void, so callers cannot await it or catch its exceptions. If no
            // verified folder is obtained, the request is dropped without a block.
            String defaultFolder = getVerifiedDownloadPath();
            
            if (defaultFolder != null)
            {

                // operation is passed by ref, so the switch below acts on whatever value the
                // constructor leaves in it.
                DownloadManager dwnldmgr = new DownloadManager(downloadUrl, passUrl, defaultFolder, ref operation);

                switch (operation)
                {
                    case CommandMode.eDownloadOnly:
                        dwnldmgr.DownloadDone += new DownloadManager.DownloadDoneEventHandler(FileReadyHandlerForDownload);
                        break;
                    case CommandMode.eOpen:
                        dwnldmgr.DownloadDone += new DownloadManager.DownloadDoneEventHandler(FileReadyHandlerForOpen);
                        break;
                    case CommandMode.eInsert:
                        dwnldmgr.DownloadDone += new DownloadManager.DownloadDoneEventHandler(FileReadyHandlerForInsert);
                        break;
                    case CommandMode.eReplace:
                        dwnldmgr.DownloadDone += new DownloadManager.DownloadDoneEventHandler(FileReadyHandlerForReplace);
                        break;
                    case CommandMode.eLocalOperation:
                        //signal local file operation
                        dwnldmgr.DownloadDone += new DownloadManager.DownloadDoneEventHandler(FileReadyHandlerForLocalOperation);
                        // Local operations fire DownloadDone at once and return before any id,
                        // block or cookie work.
                        dwnldmgr.DownloadFileReady();
                        return;
                    default:
                        dwnldmgr.DownloadDone += new DownloadManager.DownloadDoneEventHandler(FileReadyHandlerForDownload);
                        break;
                }

                string desc = "";
                string configName = "";

                try
                {
                    // downloadUrl is parsed as JSON only to label the block. Any parse or lookup
                    // failure leaves desc and configName empty.
                    JavaScriptSerializer json_serializer = new JavaScriptSerializer();
                    dynamic jsonObj = json_serializer.Deserialize<dynamic>(downloadUrl);
                    desc = jsonObj["attributes"]["partNumber"];
                    configName = jsonObj["configName"];
                }
                catch (Exception)
                {

                }

                //show the control
                showDlControls(true);
                
                // The window is already shown at this point; if no free id is found, the method
                // returns without adding a block.
                int downloadId = getUniqueDownloadId();
                if (downloadId == -1)
                    return;

                await AddDownloadBlock(downloadId.ToString(), desc, configName);

                dwnldmgr.iIndexNo = downloadId;
                // The manager is registered under its id before it is started, because
                // getPngPreview looks it up here when DownloadDone fires.
                currentDownloads.Add(dwnldmgr.iIndexNo, dwnldmgr);
                // A request the manager already refused (bad JSON, no output file) is shown as
                // failed in its block and not started: without a download URL, GetDownloadDomain
                // below would throw.
                if (dwnldmgr.mDownloadErrorInfo != DownloadErrorInfo.eNoErrorInformation)
                {
                    dwnldmgr.DownloadFileReady();
                    return;
                }
                string cookieStr;

                // Cookies for both URLs are joined and all spaces removed. Example: "a=1; b=2" and
                // "c=3" give "a=1;b=2;c=3", download-domain cookies first.
                string passCookies = PartSupplyEventHandler.getCookieStr(passUrl);
                string downCookies = PartSupplyEventHandler.getCookieStr(dwnldmgr.GetDownloadDomain());
                cookieStr = downCookies + ";" + passCookies;
                cookieStr = cookieStr.Replace(" ", "");

                // Completion arrives later through the DownloadDone handler wired above.
                dwnldmgr.startDownload(cookieStr);
            }
        }

        public void part_supply_set_download_folder()
        {
            string folder = null;
            // The stored folder, or null, is the picker's starting point. Cancelling the picker
            // changes nothing.
            string originalFolder = getDownloadFolderLocation();
            if ((originalFolder != null) && (originalFolder != ""))
            {
                folder = selectDownloadFolder(originalFolder);
            }
            else
            {
                folder = selectDownloadFolder(originalFolder);
            }

            if (folder != null)
            {
                // The folder explicitly chosen by the user is accessible.
                // It replaces the default download location.
                if (getFolderAccessRights(folder) == folderAccess.eOk)
                {
                    setDownloadFolderLocation(folder);
                }
                else
                {
                    // A folder that fails the check goes through the full verification dialogs,
                    // which save whatever folder the user finally accepts.
                    folder = getVerifiedDownloadPath(folder);
                }
            }
        }
    }
}
