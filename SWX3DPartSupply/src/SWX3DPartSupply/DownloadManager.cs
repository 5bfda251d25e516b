/*
 * Downloads one part as a zip archive and unpacks it into its own folder. The constructor reads a
 * JSON descriptor, reserves a uniquely named empty zip file in the working folder and builds the
 * companion CatiaDownloadManager. startDownload attaches the browser cookies and starts an
 * asynchronous WebClient transfer into that file. downLoadDoneCallBack records the outcome and
 * calls DownloadFileReady, which on success extracts the archive into a fresh sub-folder, flattens
 * nested folders, renames the main file and raises DownloadDone. Error paths in the constructor
 * and startDownload end in DownloadFileReady as well. webRequestManualRedirection is a separate
 * helper that follows redirects one hop at a time and shares the cookie store with startDownload.
 */
namespace SWX3DPartSupply
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web.Script.Serialization;
    using System.Windows.Forms;
    using SWX3DPartSupply.Lang;

    /// <summary>
    /// Each instance handles a single download; the constructor fills the fields that the
    /// asynchronous completion callback and DownloadFileReady read later.
    /// </summary>
    public class DownloadManager
    {
        #region public member
        /// <summary>
        /// Raised only from DownloadFileReady; the event args carry the final file path, status,
        /// iIndexNo, error info, mOperation and mConfigName.
        /// </summary>
        public event DownloadDoneEventHandler DownloadDone;

        /// <summary>
        /// Holds the caller's command mode as it was when the constructor ran, and is handed back
        /// unchanged in the DownloadDone args.
        /// </summary>
        public CommandMode mOperation;
        #endregion

        #region private members
        /// <summary>
        /// Taken from the descriptor's downloadUrl key; GetDownloadDomain and startDownload parse
        /// it as a Uri.
        /// </summary>
        private string mDownloadurl = "";
        /// <summary>
        /// Starts as the reserved zip path and, after a successful extraction, becomes the path of
        /// the renamed main file inside the new folder.
        /// </summary>
        private string mDownloadFile = "";
        private string mDownloadFileZip = "";
        private string mWorkingFolder = "";
        private DownloadStatus mDownloadStatus;
        private DownloadStatus mCatiaDownloadStatus;
        private DownloadStatus mStepDownloadStatus;
        private string mConfigName = "";
        private WebClient downloader;
        /// <summary>
        /// Not set inside this class; it is echoed in DownloadDone so a caller running several
        /// downloads can tell which one finished.
        /// </summary>
        public int iIndexNo;
        public DownloadErrorInfo mDownloadErrorInfo = DownloadErrorInfo.eNoErrorInformation;
        private bool mOnePart;
        #endregion

        public void SetCatiaDownloadStatus(DownloadStatus downloadStatus) {
            mCatiaDownloadStatus = downloadStatus;
        }
        public void SetStepDownloadStatus(DownloadStatus downloadStatus) {
            mStepDownloadStatus = downloadStatus;
        }

        #region public accessors & functions
        public string DownloadFile {
            get
            { return mDownloadFile; }
            set
            { mDownloadFile = value; }
        }
        #endregion

        /// <summary>
        /// Built last in the constructor; the success branch of DownloadFileReady asks it whether
        /// it has already processed the download and hands it the extracted folder.
        /// </summary>
        private CatiaDownloadManager mCatiaDownloadManager;

        public string GetDownloadDomain() { return GetDownloadDomain(mDownloadurl); }
        public string GetDownloadUrl() { return mDownloadurl; }
        public static string GetDownloadDomain(string downloadUrl) {
            Uri uri = new Uri(downloadUrl);
            return "https://" + uri.Host;
        }
        /// <summary>
        /// Raw "name=value;" pairs appended by SaveCookiesFromResponse across every redirect hop;
        /// each new manual request resends them all as its Cookie header.
        /// </summary>
        private StringBuilder StringCookies = new StringBuilder();
        /// <summary>
        /// Shared by the manual redirection requests, which also fill it, and by startDownload,
        /// which adds the browser cookies under the download domain.
        /// </summary>
        private CookieContainer BrowserCookies = new CookieContainer();
        /// <summary>
        /// Read from attributes.fileName in the descriptor and cleaned of invalid characters;
        /// DownloadFileReady uses it as the base name of the renamed main file.
        /// </summary>
        string attributeFileName = "";
        /// <summary>
        /// Errors found here do not end the constructor: later steps still run, and a status of
        /// eError stops the empty zip from being made. The operation argument is passed by ref
        /// because one branch switches the caller's mode to local operation.
        /// </summary>
        public DownloadManager(string url, string passUrl, string workingFolder, ref CommandMode operation) {
            string fileName = "";

            // DeserializeObject gives a Dictionary<string, object> for a JSON object, so a missing
            // key throws KeyNotFoundException and a null result makes each later lookup throw.
            dynamic downloadData = null;
            try {
                // The url argument is a JSON object, not a plain address. If parsing fails,
                // downloadData stays null and the lookups below throw.
                downloadData = new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(url);
                this.mDownloadurl = downloadData["downloadUrl"].ToString();
            } catch (System.ArgumentNullException) {
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadDownloadUrl;
                DownloadFileReady();
            } catch (KeyNotFoundException) {
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadDownloadUrl;
                DownloadFileReady();
            } catch (System.ArgumentException) {
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadDownloadUrl;
                DownloadFileReady();
            } catch (System.InvalidOperationException) {
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadDownloadUrl;
                DownloadFileReady();
            }
            try {
                // configName is optional; if it is missing or not a string, mConfigName keeps its
                // empty default.
                this.mConfigName = downloadData["configName"];
            } catch (Exception) { ; } // It is fine if it does not exist

            try {
                // In this state the label is used as the file, the caller's operation becomes
                // eLocalOperation and the constructor returns before any file, WebClient or
                // CatiaDownloadManager is created.
                if (mDownloadStatus == DownloadStatus.eError && mDownloadErrorInfo == DownloadErrorInfo.eBadDownloadFileUrl) {
                    mOperation = operation;
                    mDownloadFile = downloadData["label"].ToString();
                    mWorkingFolder = workingFolder;
                    operation = CommandMode.eLocalOperation;
                    return;
                }

                // Both fileName and attributes.fileName must be present; without either, the error
                // is recorded and fileName stays empty.
                fileName = downloadData["fileName"].ToString();
                var attributes = downloadData["attributes"];
                this.attributeFileName = attributes["fileName"];
            } catch (KeyNotFoundException) {
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadDownloadUrl;
                DownloadFileReady();
            } catch (Exception ex) when (ex is NullReferenceException || ex is Microsoft.CSharp.RuntimeBinder.RuntimeBinderException) {
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadDownloadUrl;
                DownloadFileReady();
            }


            // Each character that is invalid in a Windows file name is replaced by '_' in both
            // names, so "a/b:c.zip" becomes "a_b_c.zip".
            string invalidChars = new string(Path.GetInvalidFileNameChars());
            for (int i = 0; i < invalidChars.Length; i++) {
                char ch = invalidChars[i];
                fileName = fileName.Replace(ch.ToString(), "_");
                if (attributeFileName != null) {
                    attributeFileName = attributeFileName.Replace(ch.ToString(), "_");
                }
            }
            mWorkingFolder = workingFolder;
            mOperation = operation;
            // In this mode each download gets its own unique folder, named after the file without
            // its extension, and the zip is written there.
            if (mOnePart) {
                string filenameNoExtension = System.IO.Path.GetFileNameWithoutExtension(fileName);
                string newDirName = getUniqueFname(workingFolder, filenameNoExtension);
                workingFolder = workingFolder + "\\" + newDirName;
                Directory.CreateDirectory(workingFolder);
                mWorkingFolder = workingFolder;
            }
            downloader = new WebClient();

            // A null result means the working folder could not be listed, so no output file can be
            // chosen. The empty file made under the same lock takes the name, so a parallel download
            // picks the next one; the download overwrites it.
            lock (uniqueFnameLock) {
                // The lock is already held, so the unlocked variant is called. For "part.zip",
                // when that name is taken and no "part.zip(n)" exists, it yields "part.zip(1)",
                // because the suffix goes after the extension.
                fileName = getUniqueFnameW(workingFolder, fileName);
                try {
                    if (fileName != null && mDownloadStatus != DownloadStatus.eError)
                        File.Create(Path.Combine(workingFolder, fileName)).Close();
                } catch (Exception) {
                    fileName = null;
                }
            }
            if (fileName == null) {
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eUnableToCreateOutFile;
                DownloadFileReady();
                return;
            }
            mDownloadFileZip = Path.Combine(workingFolder, fileName);


            // Until extraction replaces it, the reported file is the zip itself; that is what
            // DownloadDone carries when extraction is skipped.
            mDownloadFile = mDownloadFileZip;


            // Receives the pass address, the whole raw JSON descriptor and this manager.
            mCatiaDownloadManager = new CatiaDownloadManager(passUrl, url, this);
        }

        private static object uniqueFnameLock = new object();
        /// <summary>
        /// The lock serializes name selection across parallel downloads; a name counts as taken only
        /// once its file exists, so the constructor makes its zip file under the same lock.
        /// </summary>
        public static string getUniqueFname(string path, string fname) { lock (uniqueFnameLock) { return getUniqueFnameW(path, fname); } }
        /// <summary>
        /// Entries matching "fname(*)" are listed. If there are none, fname is kept unless it
        /// already exists as a file or folder, in which case it becomes "fname(1)". Otherwise the
        /// number in the highest suffix plus one is used: with "x(1)" and "x(3)" present the result
        /// is "x(4)". It returns null when the folder cannot be read or does not exist.
        /// </summary>
        private static string getUniqueFnameW(string path, string fname) {

            string baseName = fname;
            string[] existingFiles;
            try {
                existingFiles = Directory.GetFileSystemEntries(path, baseName + "(*)");
            } catch (UnauthorizedAccessException) {
                return null;
            } catch (DirectoryNotFoundException) {
                return null;
            }

            if (existingFiles.Length == 0) {
                if (Directory.Exists(path + "\\" + baseName) || File.Exists(path + "\\" + baseName)) {
                    fname = baseName + "(" + "1" + ")";
                }
            } else {
                Array.Sort(existingFiles, CompareStrings);
                int max_id = 1;
                var existing_id = existingFiles.Last();
                // The entries are full paths, so the number is read between the last '(' and the
                // final character, which is taken to be ')'.
                int L = existing_id.LastIndexOf('(') + 1; int nChar = existing_id.Length - L - 1;
                max_id = int.Parse(existing_id.Substring(L, nChar));
                fname = baseName + "(" + ++max_id + ")";
            }
            return fname;
        }

        /// <summary>
        /// Orders names by the integer inside their last parentheses rather than by text, so "a(9)"
        /// sorts before "a(10)"; each name is expected to end in ')' with a number before it.
        /// </summary>
        public static int CompareStrings(string s1, string s2) { int L = s1.LastIndexOf('(') + 1; int nChar = s1.Length - L - 1; int L2 = s2.LastIndexOf('(') + 1; int nChar2 = s2.Length - L2 - 1; int i1 = int.Parse(s1.Substring(L, nChar)); int i2 = int.Parse(s2.Substring(L2, nChar2)); if (i1 < i2) { return -1; } else { if (i1 > i2) { return 1; } } return 0; }

        /// <summary>
        /// Sends one GET per hop with automatic redirects off, storing each response's cookies, and
        /// returns the body of the first response that has no Location header. The loop ends only
        /// through that return or an exception from GetResponse.
        /// </summary>
        public string webRequestManualRedirection(string url) {
            string newUrl = url;

            do {
                HttpWebRequest httpWebRequest;
                httpWebRequest = GetNewRequestForManualRedirection(newUrl);
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse()) {
                    // The port is cut from the host because a cookie domain cannot carry one.
                    SaveCookiesFromResponse(httpWebResponse, httpWebRequest.Host.Split(new char[] { ':' })[0]);
                    if ((newUrl = httpWebResponse.Headers["Location"]) == null) {
                        using (Stream stream = httpWebResponse.GetResponseStream()) {
                            return new StreamReader(stream).ReadToEnd();
                        }
                    }
                    // A relative Location is resolved against the address that answered.
                    newUrl = new Uri(httpWebResponse.ResponseUri, newUrl).AbsoluteUri;
                }
            } while (newUrl != null);

            return null;
        }
        private void SaveCookiesFromResponse(HttpWebResponse response, string domain) {
            string setCookie = response.Headers["Set-Cookie"];
            if (setCookie != null) {
                // Set-Cookie values are split at the commas that start a new cookie (not the one
                // of an expiry date), and only the leading name=value ending in ';' is kept. A
                // cookie with no attributes after its value does not match and is dropped.
                foreach (string entry in Regex.Split(setCookie, ",(?=[^;,]*=)")) {
                    // With "sid=abc; path=/,lang=en; path=/" the split gives two entries, so
                    // BrowserCookies gets sid and lang, and "sid=abc;lang=en;" is appended to
                    // StringCookies.
                    var match = Regex.Match(entry, @"(.+?)=(.+?);");
                    if (match.Captures.Count > 0) {
                        BrowserCookies.Add(new Cookie(match.Groups[1].ToString(), match.Groups[2].ToString(), "/", domain));
                        StringCookies.Append(match.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// The Location header stays visible because automatic redirects are off; cookies go out
        /// both through the shared container and as the raw header built from StringCookies.
        /// </summary>
        private HttpWebRequest GetNewRequestForManualRedirection(string url) {
            HttpWebRequest newWebRequest = (HttpWebRequest)WebRequest.Create(url);
            newWebRequest.Method = "GET";
            newWebRequest.KeepAlive = true;
            newWebRequest.AllowAutoRedirect = false;
            newWebRequest.CookieContainer = BrowserCookies;
            if (StringCookies.Length > 0)
                newWebRequest.Headers["Cookie"] = StringCookies.ToString();
            newWebRequest.ContentType = "text/plain; charset=utf-8";
            return newWebRequest;

        }
        /// <summary>
        /// TLS 1.2 is ORed into the process-wide protocol setting, keeping any protocols already
        /// enabled. The cookie string is split at ';'; only pieces with exactly one '=' and text on
        /// both sides go into BrowserCookies, so a value that itself contains '=' is left out.
        /// </summary>
        public void startDownload(string cookies) {
            if (!ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12)) {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            var uri = new Uri(this.GetDownloadDomain());
            foreach (string cookie in cookies.Split(';')) {
                var nameValuePair = cookie.Split('=');
                if (nameValuePair.Length == 2) {
                    if (nameValuePair[0] != null && nameValuePair[0].Length > 0 && nameValuePair[1] != null && nameValuePair[1].Length > 0) {
                        Cookie browserCookie = new Cookie(nameValuePair[0], nameValuePair[1]);
                        BrowserCookies.Add(uri, browserCookie);
                    }
                }
            }

            // The handler is attached before the transfer starts so the completion is not missed.
            downloader.DownloadFileCompleted += new AsyncCompletedEventHandler(downLoadDoneCallBack);

            string msg_cookie_fail = LangResourceManager.Instance.GetString("msgCookieError");
            try {
                // The whole cookie string is also sent as the WebClient's own Cookie header; if it
                // is rejected, the user is shown the localized message and the download ends with
                // eBadCookie.
                downloader.Headers.Add(HttpRequestHeader.Cookie, cookies);
            } catch (ArgumentOutOfRangeException) {
                MessageBox.Show(msg_cookie_fail);
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadCookie;
                DownloadFileReady();
                return;
            } catch (InvalidOperationException) {
                MessageBox.Show(msg_cookie_fail);
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadCookie;
                DownloadFileReady();
                return;
            }
            // will raise an exception if the url is bad!
            try {
                Uri url = new Uri(mDownloadurl);
                // can only have a file path if he url is valid!
                try {
                    // The transfer writes into the zip reserved by the constructor; its completion
                    // arrives in downLoadDoneCallBack.
                    downloader.DownloadFileAsync(url, mDownloadFileZip);
                } catch (Exception ex1) {
                    mDownloadStatus = DownloadStatus.eError;
                    mDownloadErrorInfo = DownloadErrorInfo.eBadDownloadUrl;
                    DownloadFileReady();
                }
            } catch (Exception ex2) {
                mDownloadStatus = DownloadStatus.eError;
                mDownloadErrorInfo = DownloadErrorInfo.eBadDownloadUrl;
                DownloadFileReady();
            }
        }

        /// <summary>
        /// CancelAsync makes the pending transfer complete with Cancelled set, so
        /// downLoadDoneCallBack records eCancelled.
        /// </summary>
        public void cancelDownload() {
            if (downloader != null) {
                downloader.CancelAsync();
            }
        }

        /// <summary>
        /// The error is classed by its lower-cased message text: name-resolution and connection
        /// failures become eServerUnreachable, anything else eServerError.
        /// </summary>
        public void downLoadDoneCallBack(object sender, AsyncCompletedEventArgs e) {
            if (e.Cancelled) {
                mDownloadStatus = DownloadStatus.eCancelled;
            } else if (e.Error != null) {
                if (e.Error.Message.ToLower().IndexOf("the remote name could not be resolved") != -1 ||
                    e.Error.Message.ToLower().IndexOf("unable to connect to the remote server") != -1) {
                    mDownloadErrorInfo = DownloadErrorInfo.eServerUnreachable;
                } else {
                    mDownloadErrorInfo = DownloadErrorInfo.eServerError;
                }

                mDownloadStatus = DownloadStatus.eError;
            } else {
                mDownloadStatus = DownloadStatus.eSuccess;
            }
            DownloadFileReady();
        }

        /// <summary>
        /// Returns "n/a" unchanged; otherwise drops everything up to and including the first '/',
        /// so "Assy/Default" becomes "Default" and "a/b/c" becomes "b/c".
        /// </summary>
        public static string GetValidatedConfigName(string iConfigName) {
            string tmpName = iConfigName;
            if (tmpName == "n/a") {
                return tmpName;
            }
            int iSlashPos = tmpName.IndexOf('/');
            if (iSlashPos >= 0) {
                tmpName = tmpName.Substring(iSlashPos + 1);
            }
            return tmpName;
        }

        /// <summary>
        /// Files in every folder below iSubFolder are moved straight into iTopFolder, depth first,
        /// and the emptied folders are left in place. Files lying directly in iSubFolder are not
        /// moved, and a name clash makes File.Move throw.
        /// </summary>
        public static void FlattenSubFolder(string iTopFolder, string iSubFolder) {
            foreach (string dirName in Directory.GetDirectories(iSubFolder)) {
                foreach (string fileName in Directory.GetFiles(dirName)) {
                    string newFileName = Path.Combine(iTopFolder, Path.GetFileName(fileName));
                    File.Move(fileName, newFileName);
                }
                FlattenSubFolder(iTopFolder, dirName);
            }
        }

        /// <summary>
        /// Raises DownloadDone for every outcome: success, cancellation and each error, so the
        /// download block is always updated.
        /// </summary>
        public void DownloadFileReady() {
            if (mDownloadStatus == DownloadStatus.eSuccess) {
                // Extraction is skipped in one-part mode or when the CATIA manager has already
                // handled the download; the event then reports the zip path.
                if (!mOnePart && !mCatiaDownloadManager.Processed()) {
                    string dirName = mWorkingFolder;
                    try {
                        using (ZipArchive archive = ZipFile.OpenRead(mDownloadFileZip)) {
                            string postfix = "_part";
                            // The first archive entry fixes the main file and its extension,
                            // unless an assembly entry is found below.
                            string mainFileExtension = System.IO.Path.GetExtension(archive.Entries[0].FullName);
                            try {
                                // Seven characters are cut from the end, the length of ".sldprt":
                                // "bracket.sldprt" gives "bracket_part", and only the name part is
                                // kept before it is made unique. A name shorter than seven
                                // characters throws, and the catch keeps the whole name instead,
                                // as in "a.x_part".
                                postfix = (archive.Entries[0].FullName).Substring(0, archive.Entries[0].FullName.Length - 7) + postfix;
                                postfix = System.IO.Path.GetFileName(postfix);
                                postfix = getUniqueFname(mWorkingFolder, postfix);
                            } catch (ArgumentOutOfRangeException) {
                                postfix = archive.Entries[0].FullName + postfix;
                                postfix = System.IO.Path.GetFileName(postfix);
                                postfix = getUniqueFname(mWorkingFolder, postfix);
                            }
                            string newDirName = mWorkingFolder + '\\' + postfix;
                            dirName = newDirName;
                            // Only the entry's file name is used, because flattening later moves
                            // files from nested folders up to the top of the extraction folder.
                            mDownloadFile = newDirName + '\\' + System.IO.Path.GetFileName(archive.Entries[0].FullName);
                            // The first .sldasm entry, in any letter case, takes over: the folder
                            // becomes "<name>_assembly" and the assembly becomes the main file.
                            foreach (ZipArchiveEntry entry in archive.Entries) {
                                if (entry.FullName.EndsWith(".sldasm", StringComparison.CurrentCultureIgnoreCase)) {
                                    postfix = (entry.FullName).Substring(0, entry.FullName.Length - 7) + "_assembly";
                                    postfix = System.IO.Path.GetFileName(postfix);
                                    postfix = getUniqueFname(mWorkingFolder, postfix);
                                    newDirName = mWorkingFolder + '\\' + postfix;
                                    dirName = newDirName;
                                    mDownloadFile = newDirName + '\\' + System.IO.Path.GetFileName(entry.FullName);
                                    mainFileExtension = System.IO.Path.GetExtension(entry.FullName);
                                    break;
                                }
                            }
                            try {
                                // A failure here or while flattening is recorded, but the steps go
                                // on, so the rename below may still throw into the outer catch.
                                ZipFile.ExtractToDirectory(mDownloadFileZip, dirName);
                            } catch (Exception ex1) {
                                mDownloadStatus = DownloadStatus.eError;
                                mDownloadErrorInfo = DownloadErrorInfo.eUnableToCreateOutFile;
                            }
                            try {
                                FlattenSubFolder(dirName, dirName);
                            } catch (Exception ex2) {
                                mDownloadStatus = DownloadStatus.eError;
                                mDownloadErrorInfo = DownloadErrorInfo.eUnableToCreateOutFile;
                            }
                            {
                                // The main file is renamed after the attribute file name: "M5
                                // bolt" with ".sldprt" gives "<folder>\M5 bolt.sldprt".
                                string filename = dirName + '\\' + attributeFileName + mainFileExtension;
                                System.IO.File.Move(mDownloadFile, filename);
                                mDownloadFile = filename;
                            }
                        }
                    } catch (Exception ex1) {
                        mDownloadStatus = DownloadStatus.eError;
                        mDownloadErrorInfo = DownloadErrorInfo.eUnableToCreateOutFile;
                    }
                    try {
                        // The zip is removed whatever the extraction outcome, and a failed delete
                        // is ignored.
                        File.Delete(mDownloadFileZip);
                    } catch (Exception ex2) {
                        ;
                    }
                    // When the CATIA manager takes over the extracted folder, DownloadDone is not
                    // raised here; this call is made even if extraction recorded an error.
                    if (mCatiaDownloadManager.ProcessDownload(dirName)) {
                        return;
                    }
                }
                if (DownloadDone != null) {
                    DownloadDone(this, new DownloadDoneEventArgs(mDownloadFile, mDownloadStatus, iIndexNo, mDownloadErrorInfo, mOperation, mConfigName));
                }
                return;
            } else {
                if (DownloadDone != null) {
                    DownloadDone(this, new DownloadDoneEventArgs(mDownloadFile, mDownloadStatus, iIndexNo, mDownloadErrorInfo, mOperation, mConfigName));
                }
                return;
            }
        }
        public delegate void DownloadDoneEventHandler(object sender, DownloadDoneEventArgs e);
    }
}
