/*
 * Exports the active part as a timestamped copy in the user's Downloads folder, uploads it to a
 * 3DDrive storage service and returns a quote page URL for it; it also checks for add-in updates,
 * then downloads and launches them. Both upload entry points store the platform JSON in
 * strWebServices and then call saveFileTo3DDrive. That method picks the tenant's services, logs in
 * through the passport CAS endpoint, posts the file as multipart form data and registers the
 * returned receipt as a Document. When the first tenant returns nothing, the callers retry every
 * other listed platform. updateMarketPlaceAddin fills the static version and installer fields that
 * setIgnoreUpdateVersion and updateMP read later.
 */
using System;
using System.Linq;
using System.Text;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Runtime.InteropServices;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Script.Serialization;
using Microsoft.Win32;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using SWX3DPartSupplyApiMP;
using System.Windows.Forms;
using System.IO.Compression;
using SWXHTTPUtils;
using SelraLor.Lang;
using System.Xml.Serialization;
using System.Resources;

namespace SelraLor
{
     /// <summary>
     /// Each instance keeps the platform JSON and the SolidWorks application between calls, while
     /// the add-in component and the update details are static and shared by every instance.
     /// </summary>
     public class SWX3DPrintApi
     {
          // Import the SW3DMarketPlace makeToQuote API to get the latest language.
          [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
          [return: MarshalAs(UnmanagedType.BStr)]
          private static extern string GetPlatformCurrentLanguage();

          /// <summary>
          /// Gives the folder that updateMP creates when missing, downloads the installer zip into
          /// and extracts it beside.
          /// </summary>
          [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
          [return: MarshalAs(UnmanagedType.BStr)]
          public static extern string GetInstallerFolder();

          /// <summary>
          /// Returns the text that isProductionPassport searches for inside a passport URL.
          /// </summary>
          [DllImport("SWMarketplaceAddin.dll", CallingConvention = CallingConvention.Cdecl)]
          [return: MarshalAs(UnmanagedType.BStr)]
          private static extern string SW3DCompassPanelResourceManager_GetProductionPassportURL();

          [DllImport("wininet.dll", SetLastError = true)]
          public static extern bool InternetGetCookie(string lpszUrl, string lpszCookieName,
          System.Text.StringBuilder lpszCookieData, ref int lpdwSize);

          /// <summary>
          /// Holds the JSON with a "platforms" array whose entries carry "id" and a "services" list
          /// of id/url pairs; both upload methods assign it, and saveFileTo3DDrive parses it, so an
          /// upload method must set it before that call.
          /// </summary>
          string strWebServices = null;
          /// <summary>
          /// Set by InitSWApp, uploadProduct and updateMP; LocalSave and uploadProduct hand it to
          /// the file type dialog.
          /// </summary>
          private ISldWorks mSwApp = null;

          /// <summary>
          /// Created by ConnectToAddin and set back to null by DisconnectFromAddin.
          /// </summary>
          private static SWAddinComponent mSWAddinComponent;
          /// <summary>
          /// Filled from the "v=" field of the update response; stays empty until a check succeeds,
          /// and setIgnoreUpdateVersion writes whatever it holds at that moment.
          /// </summary>
          private static String mNewAddinVersion = "";
          /// <summary>
          /// Installer URL from the "f=" field; updateMP turns it into a Uri, so a successful
          /// updateMarketPlaceAddin call must come first.
          /// </summary>
          private static String updateMPPath = "";

          string GetTimestamp(DateTime value)
          {
               // Gives month, day, hour, minute and second with no year, so 14 March at 09:30:05
               // becomes "_0314093005", and the same instant in another year gives the same
               // suffix.
               return value.ToString("_MMddHHmmss");
          }

          public void InitSWApp(System.Object iSwApp, String iMyAppsURL)
          {
               // Only the application object is kept; the cast throws when the object is not an
               // ISldWorks.
               mSwApp = (ISldWorks)iSwApp;
          }

          #region "upload APIs"

          /// <summary>
          /// oType is written only when the dialog returns OK; on any other result it keeps the
          /// caller's value and the method returns false.
          /// </summary>
          public bool uploadProductOptionDialog(ISldWorks iSWApp, ref string oType,System.Object iSupportedTypes = null)
          {
               bool result = false;
               FileTypeDialogue formUpload = new FileTypeDialogue(iSWApp, iSupportedTypes);

               if (formUpload.ShowDialog().Equals(DialogResult.OK))
               {
                    oType = formUpload.fileType();
                    result = true;
               }
               return result;
          }

          // Used only when developer is using a urn to test
          public static string getMakeTestDrive()
          {
               // Returns the variable's value when it is set and non-empty, otherwise an empty
               // string; a non-empty value replaces the drive URL in saveFileTo3DDrive and stops
               // the multi-platform retry in uploadProductImmersive.
               string mMakeTestURL = "";
               string mURLType = System.Environment.GetEnvironmentVariable("SW3DEXPERIENCEAddin_MakeTestDrive");
               if (mURLType != null && mURLType.Length > 0)
                    mMakeTestURL = mURLType;
               return mMakeTestURL;
          }


          /// <summary>
          /// Exports the given configuration and uploads it, returning only the document id parsed
          /// from the resulting quote URL, or an empty string when no upload succeeded.
          /// </summary>
          public string uploadProductImmersive(ISldWorks iSWApp, ModelDoc2 iModelDoc, string iConfigName , string iMyAppsURLs, String iPassportURL, String iCasCookie, String iTenant,string iFileType)
          {
               String returnValue = "";
               strWebServices = iMyAppsURLs;
               ModelDocExtension modExt = iModelDoc.Extension;
               string mFilePath = iModelDoc.GetPathName();
               int errors = 0;
               int warnings = 0;

               // Define path for saving downloads:
               string pathDownload = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
               
               // Construct name of saved file as document name plus timestamp:
               string timestamp = GetTimestamp(System.DateTime.Now);

               // For a model at "...\bracket.SLDPRT" and type "stl", the target becomes
               // "<profile>\Downloads\bracket_0314093005.stl".
               pathDownload = Path.Combine(pathDownload, "Downloads");
               string filename = Path.GetFileNameWithoutExtension(mFilePath) + timestamp + "." + iFileType;
               pathDownload = pathDownload + "\\" + filename;

               int nRetVal = 0;
               // Activating the document first makes the configuration switch and the export act
               // on this model.
               iSWApp.ActivateDoc2(iModelDoc.GetTitle(),true, ref nRetVal);
               iModelDoc.ClearSelection2(true);
               ConfigurationManager mConfigMgr = (ConfigurationManager)iModelDoc.ConfigurationManager;
               Configuration mConfig = (Configuration)mConfigMgr.ActiveConfiguration;
               // The current configuration name is kept so it can be restored once the requested
               // configuration has been exported.
               string CurConfigName = mConfig.Name;
               iModelDoc.ShowConfiguration2(iConfigName);

               // Silent suppresses prompts and Copy writes a copy, so the open document keeps its
               // own path after the export.
               int nSaveAsOpts = (int)swSaveAsOptions_e.swSaveAsOptions_Silent + (int)swSaveAsOptions_e.swSaveAsOptions_Copy;
               modExt.SaveAs(pathDownload, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, nSaveAsOpts, null, ref errors, ref warnings);
               // The original configuration is restored before the upload starts, so a failed
               // upload still leaves the model as it was.
               iModelDoc.ShowConfiguration2(CurConfigName);

               returnValue = saveFileTo3DDrive(iModelDoc, filename, pathDownload, iPassportURL, iCasCookie, iTenant);
               // Other platforms are tried only when the first tenant gave nothing and no test
               // drive override is set.
               if ((returnValue.Length == 0) && (getMakeTestDrive().Length == 0))
               {
                    JavaScriptSerializer mJsonEvaluator = new JavaScriptSerializer();
                    dynamic mInitEvals = mJsonEvaluator.Deserialize<object>(strWebServices);
                    // The loop re-checks for the "platforms" key on each pass; without that key no
                    // retry happens.
                    for (int i = 0; mInitEvals.ContainsKey("platforms") && i < ((System.Collections.ICollection)mInitEvals["platforms"]).Count; i++)
                    {
                         string mPlatformId = mInitEvals["platforms"][i]["id"];
                                   
                         // Don't loop around to Immersive
                         if (mPlatformId == iTenant)
                              continue;
                              
                         // Each attempt repeats the whole login and upload, and the first
                         // non-empty URL ends the loop.
                         returnValue  = saveFileTo3DDrive(iModelDoc, filename, pathDownload, iPassportURL, iCasCookie, mPlatformId);
                         if (returnValue.Length > 0)
                              break;
                    }     
               }

               // Captures the text after "documentId" plus ':' or '=' up to the last '/', ' ' or
               // '&' before "documentName"; for
               // "...edit?documentId=ABC&documentName=x.stl&source=..." group 1 is "ABC". When
               // returnValue is empty there is no match and the group yields an empty string.
               string strRegex = @"documentId[:=](.*)[/ &]documentName";
               Match m = Regex.Match(returnValue,strRegex);

               return m.Groups[1].ToString();
          }

          public static bool IsImmersiveMake()
          {
               // Returns true unless the variable equals exactly "1"; the result picks the message
               // texts and the source parameter added to the quote URL.
               bool bIsImmersiveMake = true;
               string mDisableImmersiveMake = System.Environment.GetEnvironmentVariable("SWAddinDisableImmsersiveMake");
               if (mDisableImmersiveMake != null && mDisableImmersiveMake == "1")
                    bIsImmersiveMake = false;
               return bIsImmersiveMake;                    
          }


          /// <summary>
          /// Checks the active document, lets only saved part documents through, asks for a file
          /// type, then uploads and returns the full quote URL, or an empty string after any
          /// message or cancel.
          /// </summary>
          public string uploadProduct(System.Object iSWApp, string iMyAppsURLs, String iPassportURL, String iCasCookie, String iLang, String iTenant)
          {
               String returnValue = "";
               strWebServices = iMyAppsURLs;

               // Add use lang for any use message boxes.
               LangResourceManager resourceManager = LangResourceManager.Instance;
               mSwApp = (ISldWorks)iSWApp;
               // The language is set before any message box so that GetString returns text in that
               // language.
               resourceManager.Initialize(iLang);

               // A missing application or no active document shows a message and returns an empty
               // string.
               if ((mSwApp == null) || (mSwApp.ActiveDoc == null))
               {
                    string instMessage = "";
                    if (IsImmersiveMake())
                         instMessage = LangResourceManager.Instance.GetString("NoOpenDocumentImmersive");
                    else
                         instMessage = LangResourceManager.Instance.GetString("NoOpenDocument");

                    System.Windows.Forms.MessageBox.Show(instMessage);
                    return returnValue;
               }
               ModelDoc2 swModel = (ModelDoc2)mSwApp.ActiveDoc;
               ModelDocExtension modExt = swModel.Extension;
               // Drawings get the same message as having no document open.
               if (swModel.GetType() == (int)swDocumentTypes_e.swDocDRAWING)
               {
                    string instMessage = "";
                    if (IsImmersiveMake())
                         instMessage = LangResourceManager.Instance.GetString("NoOpenDocumentImmersive");
                    else
                         instMessage = LangResourceManager.Instance.GetString("NoOpenDocument");
                    System.Windows.Forms.MessageBox.Show(instMessage);
                    return returnValue;
               }
               else
               {
                    // Check for Assembly File Open
                    if (swModel.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY)
                    {
                         string instMessage = LangResourceManager.Instance.GetString("AssemblyDocument");
                         System.Windows.Forms.MessageBox.Show(instMessage);
                         return returnValue;
                    }

                    // Operations involving file open (Part file)
                    if (swModel.GetType() == (int)swDocumentTypes_e.swDocPART)
                    {


                         // An unsaved part has an empty path, which would leave the exported file
                         // name with only the timestamp.
                         string mFilePath = swModel.GetPathName();
                         // Check for unsaved files
                         if (mFilePath.Length == 0)
                         {
                              string msgUnsavedFiles = LangResourceManager.Instance.GetString("DocumentNotSaved");
                              System.Windows.Forms.MessageBox.Show(msgUnsavedFiles);
                              return returnValue;
                         }

                         FileTypeDialogue formUpload = new FileTypeDialogue(mSwApp);
                         // Any result other than OK leaves returnValue empty.
                         DialogResult fileType = formUpload.ShowDialog();
                         if (fileType.Equals(DialogResult.OK))
                         {
                              int errors = 0;
                              int warnings = 0;

                              // Define path for saving downloads:
                              string pathDownload = System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

                              // Construct name of saved file as document name plus timestamp:
                              string timestamp = GetTimestamp(System.DateTime.Now);

                              pathDownload = Path.Combine(pathDownload, "Downloads");
                              string filename = Path.GetFileNameWithoutExtension(mFilePath) + timestamp + "." + formUpload.fileType();
                              pathDownload = pathDownload + "\\" + filename;

                              // Save the active configuration only otherwise will be saved with name +_savedactive.
                              swModel.ClearSelection2(true);
                              // No configuration is switched here, so whatever configuration is
                              // active gets exported.
                              int nSaveAsOpts = (int)swSaveAsOptions_e.swSaveAsOptions_Silent + (int)swSaveAsOptions_e.swSaveAsOptions_Copy;
                              modExt.SaveAs(pathDownload, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, nSaveAsOpts, null, ref errors, ref warnings);
                              
                              returnValue = saveFileTo3DDrive((ModelDoc2)mSwApp.ActiveDoc, filename, pathDownload, iPassportURL, iCasCookie, iTenant);
                              // Unlike uploadProductImmersive, this retry runs even when a test
                              // drive override is set.
                              if (returnValue.Length == 0)
                              {
                                   JavaScriptSerializer mJsonEvaluator = new JavaScriptSerializer();
                                   dynamic mInitEvals = mJsonEvaluator.Deserialize<object>(strWebServices);
                                   for (int i = 0; mInitEvals.ContainsKey("platforms") && i < ((System.Collections.ICollection)mInitEvals["platforms"]).Count; i++)
                                   {
                                        string mPlatformId = mInitEvals["platforms"][i]["id"];
                                                       
                                        // Don't loop around to Immersive
                                        if (mPlatformId == iTenant)
                                             continue;
                                             
                                        // Loop to other productions
                                        returnValue = saveFileTo3DDrive((ModelDoc2)mSwApp.ActiveDoc, filename, pathDownload, iPassportURL, iCasCookie, mPlatformId);
                                        if (returnValue.Length > 0)
                                             break;
                                   }
                              }
                         }
                    }
               }

               return returnValue;
          }

          /// <summary>
          /// Shows the file type dialog only for parts and then saves to the given path with the
          /// Silent option alone, without Copy; it returns true once OK is chosen whatever SaveAs
          /// reports, and false for other document types or a cancelled dialog.
          /// </summary>
          private bool LocalSave(ModelDoc2 mod, string pathDownload)
          {
               // Operations involving file open
               // model is not an assembly

               ModelDoc2 swModel = mod;
               string mFilePath = swModel.GetPathName();
               ModelDocExtension modExt = swModel.Extension;

               if (swModel.GetType() == (int)swDocumentTypes_e.swDocPART)
               {
                    FileTypeDialogue formUpload = new FileTypeDialogue(mSwApp);
                    DialogResult fileType = formUpload.ShowDialog();
                    if (fileType.Equals(DialogResult.OK))
                    {
                         int nError = 0;
                         int nWarning = 0;
                         int nSaveAsOpts = (int)swSaveAsOptions_e.swSaveAsOptions_Silent;
                         modExt.SaveAs(pathDownload, (int)swSaveAsVersion_e.swSaveAsCurrentVersion, nSaveAsOpts, null, ref nError, ref nWarning);

                         return true;
                    }
               }
               return false;

          }

          /// <summary>
          /// Splits the cookie string on spaces and matches each token first as "name=value;" and
          /// then as "name=value"; a later match of the same name overwrites an earlier one. For
          /// "a=1; b=2" and "b" the tokens are "a=1;" and "b=2", the second form matches the
          /// latter, and "2" is returned; null means no token had that name.
          /// </summary>
          private string getCookie(string iCookieName, string iCookies)
          {
               string ncookies = null;
               string[] cookiesContainer = System.Text.RegularExpressions.Regex.Split(iCookies, " ");
               foreach (string cookie in cookiesContainer)
               {
                    Match m = Regex.Match(cookie, @"(.+?)=(.+?);");
                    if (m.Captures.Count == 0)
                         m = Regex.Match(cookie, @"(.+?)=(.+)");
                    if (m.Captures.Count == 0)
                    {
                         continue;
                    }
                    if (m.Groups[1].ToString() == iCookieName)
                         ncookies = m.Groups[2].ToString();
               }
               return ncookies;
          }

          private bool isProductionPassport(string iPassportURL)
          {
               bool mReturn = false;
               // True when the URL contains the production passport text from the native library
               // or, failing that, the tenant production passport value from
               // SWX3DECEFBrowserHandler.
               mReturn = iPassportURL.Contains(SW3DCompassPanelResourceManager_GetProductionPassportURL());
               if (!mReturn)
                    mReturn = iPassportURL.Contains(SWX3DECEFBrowserHandler.getMakeTenantPassportProduction());
               return mReturn;
          }

          /// <summary>
          /// Uploads the file at sFilename under the display name to the 3DDrive of the given
          /// tenant and returns the quote edit URL; any failure from the CAS step onward yields an
          /// empty string, which callers take as a cue to try the next platform.
          /// </summary>
          private string saveFileTo3DDrive(ModelDoc2 mod, string name, string sFilename, String iPassportURL, String iCasCookie, String iTenant)
          {
               // Adds TLS 1.2 to the process-wide protocol set and keeps the protocols already
               // enabled, which affects every later request in the process.
               if (!ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12))
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

               String returnValue = "";

               JavaScriptSerializer mJsonEvaluator = new JavaScriptSerializer();
               dynamic mInitEvals = mJsonEvaluator.Deserialize<object>(strWebServices);
               // Starts with the first platform's services and switches to the matching tenant's
               // list below; with no "platforms" key it falls back to an empty array, so no drive
               // URL is found.
               dynamic mPlatformServices = mInitEvals.ContainsKey("platforms") ? mInitEvals["platforms"][0]["services"] : new object[0];
               for (int i = 0; mInitEvals.ContainsKey("platforms") && i < ((System.Collections.ICollection)mInitEvals["platforms"]).Count; i++)
               {
                    string mPlatformId = mInitEvals["platforms"][i]["id"];
                    if (mPlatformId == iTenant)
                    {
                         mPlatformServices = mInitEvals["platforms"][i]["services"];
                         break;
                    }           
               }     

               String mPassportURL = iPassportURL;
               // This request only collects a JSESSIONID cookie that is forwarded to the CAS
               // login; every failure here is caught and ignored, and the upload goes on without
               // that cookie.
               HttpWebRequest mPassportRequest = (HttpWebRequest)WebRequest.Create(iPassportURL + "/login?action=get_auth_params");
               SWXHTTPUtils.SWXHTTPService.SetProxy(ref mPassportRequest);
               mPassportRequest.Method = "GET";
               mPassportRequest.CookieContainer = new CookieContainer();
               if (!string.IsNullOrEmpty(iCasCookie))
                    SWXHTTPService.SetCasCookieToContainer(mPassportRequest.CookieContainer, mPassportURL, iCasCookie, "");

               System.Net.Cookie mJsSessionId = null, mServerId = null;
               try
               {
                    WebResponse myWebResponse = mPassportRequest.GetResponse();
                    Stream responseStream = myWebResponse.GetResponseStream();
                    StreamReader responseStreamReader = new StreamReader(responseStream);

                    JavaScriptSerializer mPassJsonEvaluator = new JavaScriptSerializer();
                    string mPassResp = responseStreamReader.ReadToEnd();
                    dynamic mPassInitEvals = mPassJsonEvaluator.Deserialize<object>(mPassResp);
                    if (mPassInitEvals["lt"] != "")
                    {
                         mJsSessionId = new Cookie("lt", mPassInitEvals["lt"]);
                    }

                    // Give us any cookies and other information
                    for (int i = 0; i < myWebResponse.Headers.Count; i++)
                    {
                         string header = myWebResponse.Headers.GetKey(i);
                         if (header == "Set-Cookie")
                         {
                              string mCookieHolder = myWebResponse.Headers.Get(i);
                              // Each comma-separated piece must match "name=value;" to count, and
                              // the last JSESSIONID found is kept.
                              string[] cookiesContainer = mCookieHolder.Split(',');
                              foreach (string cookie in cookiesContainer)
                              {
                                   string mCookie = cookie;
                                   Match m = Regex.Match(mCookie, @"(.+?)=(.+?);");
                                   if (m.Captures.Count == 0)
                                   {
                                        continue;
                                   }
                                   if (m.Groups[1].ToString() == "JSESSIONID")
                                        mServerId = new Cookie(m.Groups[1].ToString(), m.Groups[2].ToString());
                              }
                         }
                    }
                    myWebResponse.Close();
               }
               catch
               {

               }

               // Find the 3DDrive service URL
               String mDriveURL = "";
               // The first service whose id is "3DDrive" or "drive" gives the drive URL.
               for (int mIndex = 0; mIndex < ((System.Collections.ICollection)mPlatformServices).Count; mIndex++)
               {
                    if (mPlatformServices[mIndex]["id"] == "3DDrive" || mPlatformServices[mIndex]["id"] == "drive")
                    {
                         mDriveURL = mPlatformServices[mIndex]["url"];
                         break;
                    }
               }

               // The production fallback is used only when no drive service was listed, and a test
               // drive override then replaces either value.
               if ((mDriveURL == null || mDriveURL.Length == 0) && isProductionPassport(iPassportURL))
                    mDriveURL = SWX3DECEFBrowserHandler.getMakeTenant3DDriveProduction();
               if (getMakeTestDrive().Length > 0)
                    mDriveURL = getMakeTestDrive();
                    
               // ---------------------------------
               // --------//CAS STEP 1/2------------
               // ---------------------------------
               String urlStep = mPassportURL + "/cas/login?service=" + Uri.EscapeDataString(mDriveURL + "/resources/3ddrive/v1/bos/ticket?tenant=" + iTenant);
               CookieContainer mCasCookieContainer = new CookieContainer();
               Uri uriCASStep = new Uri(urlStep);
               
               if (mServerId != null)
                    mCasCookieContainer.Add(uriCASStep, mServerId);
                    
               if (!string.IsNullOrEmpty(iCasCookie))
                    SWXHTTPService.SetCasCookieToContainer(mCasCookieContainer, mPassportURL, iCasCookie,SWX3DECEFBrowserHandler.getMakeTestTenant());
                    
               HttpWebRequest mCASPost_URLStep = (HttpWebRequest)WebRequest.Create(urlStep);
               SWXHTTPUtils.SWXHTTPService.SetProxy(ref mCASPost_URLStep);
               mCASPost_URLStep.Method = "GET";
               mCASPost_URLStep.ContentType = "text/plain; charset=utf-8";
               mCASPost_URLStep.Accept = "*/*";
               mCASPost_URLStep.Headers.Add("Accept-Language", "en-US,en;q=0.8");
               mCASPost_URLStep.CookieContainer = mCasCookieContainer;
          
               WebResponse myWRespStep = null;
               try
               {
                    // From this response the code takes the CSRF token header, the JSESSIONID and
                    // SERVERID values from Set-Cookie, and a JSON body with "ticket", "actionurl"
                    // and "jobticket".
                    myWRespStep = mCASPost_URLStep.GetResponse();
                    Stream resStreamStep = myWRespStep.GetResponseStream();

                    string token = myWRespStep.Headers["X-DS-CSRFTOKEN"];

                    // noCidCookie
                    string jsessionStr = myWRespStep.Headers["Set-Cookie"];
                    // The value starts 11 characters after "JSESSIONID", skipping its ten letters
                    // and '=', and runs to the next ';', so "JSESSIONID=abc; Path=/" gives "abc";
                    // a missing name makes Substring throw, and the catch below turns that into an
                    // empty result.
                    int startIndex = jsessionStr.IndexOf("JSESSIONID");
                    int endIndex = jsessionStr.IndexOf(";", startIndex + 1);
                    string jsessionIDName = jsessionStr.Substring(startIndex + 11, endIndex - startIndex - 11);
                    System.Net.Cookie noCidCookie = new Cookie("JSESSIONID", jsessionIDName);
                    // The same parsing with an offset of 9 skips "SERVERID=".
                    startIndex = jsessionStr.IndexOf("SERVERID");
                    endIndex = jsessionStr.IndexOf(";", startIndex + 1);
                    string serverIDName = jsessionStr.Substring(startIndex + 9, endIndex - startIndex - 9);
                    System.Net.Cookie serverIDCookie = new Cookie("SERVERID", serverIDName);

                    // do the JSON
                    StreamReader readerStep = new StreamReader(resStreamStep);
                    JavaScriptSerializer jsonEvaluatorStep = new JavaScriptSerializer();
                    string responseStep = readerStep.ReadToEnd();
                    dynamic theBodyStep = jsonEvaluatorStep.Deserialize<object>(responseStep);
                    string ticket = theBodyStep["ticket"];
                    string theActionUrlStep = theBodyStep["actionurl"];

                    // Now ready to start the upload operation:
                    String timestamp = "---------------------------" + DateTime.Now.Ticks.ToString("x");
                    byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + timestamp + "\r\n");

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(theActionUrlStep);
                    SWXHTTPUtils.SWXHTTPService.SetProxy(ref request);
                    request.ContentType = "multipart/form-data; boundary=" + timestamp;
                    request.Method = "POST";
                    request.Accept = "*/*";

                    request.Headers.Add("Accept-Language", "en-US,en;q=0.8");
                    request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/43.0.2357.130 Safari/537.36";

                    Stream requestStream = request.GetRequestStream();
                    // The first delimiter has no leading CRLF because nothing comes before it in
                    // the body.
                    byte[] trailer = System.Text.Encoding.ASCII.GetBytes("--" + timestamp + "\r\n");

                    requestStream.Write(trailer, 0, trailer.Length);
                    // The form field name comes from the JSON "jobticket" value and its content is
                    // the ticket.
                    string packet = "Content-Disposition: form-data; name=\"" + theBodyStep["jobticket"] + "\" \r\n\r\n";
                    packet += ticket;
                    byte[] formItemBytes = System.Text.Encoding.UTF8.GetBytes(packet);
                    requestStream.Write(formItemBytes, 0, formItemBytes.Length);

                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                    packet = "Content-Disposition: form-data; name=\"file-name\"\r\n\r\n";
                    packet += name;
                    formItemBytes = System.Text.Encoding.UTF8.GetBytes(packet);
                    requestStream.Write(formItemBytes, 0, formItemBytes.Length);

                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                    // The file bytes go in the part named "file_0", with the display name as the
                    // filename.
                    string binaryHeader = "Content-Disposition: form-data; name=\"" + "file_0"
                                               + "\"; filename=\"" + name + "\"\r\nContent-Type: application/octet-stream\r\n\r\n";

                    byte[] binaryHeaderBytes = System.Text.UTF8Encoding.UTF8.GetBytes(binaryHeader);

                    requestStream.Write(binaryHeaderBytes, 0, binaryHeaderBytes.Length);


                    // FileShare.ReadWrite lets the open succeed even if another handle still holds
                    // the exported file for writing.
                    using (FileStream fileStream = new FileStream(sFilename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                         byte[] buffer = new byte[4096];
                         int bytesRead = 0;
                         // Reads 4096-byte chunks and writes only bytesRead, so the final short
                         // chunk adds no padding.
                         while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                         {
                              requestStream.Write(buffer, 0, bytesRead);
                         }
                    }

                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                    packet = "Content-Disposition: form-data; name=\"file-title\"\r\n\r\n";
                    packet += name;
                    formItemBytes = System.Text.Encoding.UTF8.GetBytes(packet);
                    requestStream.Write(formItemBytes, 0, formItemBytes.Length);

                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);

                    packet = "Content-Disposition: form-data; name=\"file-description\"\r\n\r\n";
                    packet += name;
                    formItemBytes = System.Text.Encoding.UTF8.GetBytes(packet);
                    requestStream.Write(formItemBytes, 0, formItemBytes.Length);


                    // The closing delimiter ends with "--", which marks the end of the multipart
                    // body.
                    boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + timestamp + "--\r\n");
                    requestStream.Write(boundarybytes, 0, boundarybytes.Length);
                    requestStream.Close();

                    WebResponse mResponse = request.GetResponse();

                    Stream responseStream = mResponse.GetResponseStream();
                    StreamReader responseStreamReader = new StreamReader(responseStream);

                    string str = responseStreamReader.ReadToEnd();
                    mResponse.Close();
                    // Skips 20 characters from the start of the 17-character marker, then takes
                    // the text between the next two single quotes; "__fcs__jobReceipt = 'R123'"
                    // yields "R123".
                    int istart = str.IndexOf("__fcs__jobReceipt");
                    string str1 = str.Substring(istart + 20);
                    int idend1 = str1.IndexOf("'");
                    int idend2 = str1.IndexOf("'", idend1 + 1);
                    string receipt = str1.Substring(idend1 + 1, idend2 - idend1 - 1);

                    // The content request reuses the JSESSIONID and SERVERID from the CAS step and
                    // sends the CSRF token as a header, which ties the receipt to the same
                    // session.
                    String contentURL = mDriveURL + "/resources/3ddrive/v1/bos/DSROOT/contents?tenant=" + iTenant;
                    CookieContainer cookieContainer = new CookieContainer();
                    Uri uriDrive = new Uri(contentURL);
                    cookieContainer.Add(uriDrive, noCidCookie);
                    cookieContainer.Add(uriDrive, serverIDCookie);
                    HttpWebRequest myConPost_URL = (HttpWebRequest)WebRequest.Create(contentURL);
                    SWXHTTPUtils.SWXHTTPService.SetProxy(ref myConPost_URL);
                    myConPost_URL.Method = "POST";
                    myConPost_URL.ContentType = "application/json; charset=utf-8";
                    myConPost_URL.Accept = "*/*";
                    myConPost_URL.Headers.Add("Accept-Language", "en-US,en;q=0.8");
                    myConPost_URL.UserAgent = "Mozilla/5.0 (Windows NT 6.1; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/55.0.2883.87 Safari/537.36";
                    myConPost_URL.CookieContainer = cookieContainer;

                    myConPost_URL.Headers.Add("X-DS-CSRFTOKEN", token);

                    // For name "bracket_0314093005.stl" and receipt "R123" this produces
                    // {"type":"Document","file":"bracket_0314093005.stl","description":"","title":"bracket_0314093005.stl","receipt":"R123"}.
                    string jsonHere = "";
                    jsonHere +=
                         "{";
                    jsonHere +=
                         "\"type\":\"Document\",";
                    jsonHere +=
                         "\"file\":\"" + name + "\",";
                    jsonHere +=
                         "\"description\":\"\",";
                    jsonHere +=
                         "\"title\":\"" + name + "\",";
                    jsonHere +=
                         "\"receipt\":\"" + receipt + "\"";
                    jsonHere +=
                         "}";

                    using (Stream s = myConPost_URL.GetRequestStream())
                    {
                         using (StreamWriter sw = new StreamWriter(s))
                         {
                              // write the values in the JSON object.
                              sw.Write(jsonHere);
                         }
                    }

                    WebResponse myWebResponse = myConPost_URL.GetResponse();

                    Stream respStream = myWebResponse.GetResponseStream();
                    StreamReader readerRespStream = new StreamReader(respStream);

                    JavaScriptSerializer mJsonEvaluatorResponse = new JavaScriptSerializer();
                    string mResp = readerRespStream.ReadToEnd();
                    myWebResponse.Close();
                    dynamic initEvalsResp = mJsonEvaluatorResponse.Deserialize<object>(mResp);

                    // The id of the created document becomes the documentId parameter of the quote
                    // URL.
                    string id = initEvalsResp["id"];

                    // Get the 3DPassport base URL to build the workspace url
                    String baseUrl = "";
                    // The base is the scheme and host of the "mppresentation" service; with no
                    // such service it stays empty, the URL starts with "/quote/edit", and a test
                    // URL override replaces it.
                    for (int i = 0; i < ((System.Collections.ICollection)mPlatformServices).Count; i++)
                    {
                         if (mPlatformServices[i]["id"] == "mppresentation")
                         {
                              String mpPresentationURL = mPlatformServices[i]["url"];
                              Uri uriPath = new Uri(mpPresentationURL);
                              baseUrl = uriPath.Scheme + Uri.SchemeDelimiter + uriPath.Host;
                              break;
                         }
                    }

                    if (getMakeTestUrl().Length > 0)
                         baseUrl = getMakeTestUrl();
                    // The result looks like
                    // "<base>/quote/edit?documentId=ID&documentName=bracket_0314093005.stl&source=solidworks&utm_medium=NATIVE_APP".
                    returnValue = baseUrl + "/quote/edit?documentId=" + id + "&documentName=" + name;
                    if (IsImmersiveMake())
                         returnValue += "&source=solidworks&utm_medium=NATIVE_APP";
                    else
                         returnValue += "&source=legacysolidworks&utm_medium=NATIVE_APP";
                    return returnValue;
               }
               catch (Exception)
               {
               }
               finally
               {
                    // This runs on success and on failure, so the CAS step response is always
                    // closed once it was obtained.
                    if (myWRespStep != null)
                         myWRespStep.Close();
                    myWRespStep = null;
               }
               return returnValue;
          }

          #endregion

          /// <summary>
          /// Get Language Strings
          /// </summary>
          /// <param name="iStringName"></param>
          /// <returns></returns>
          public string getLangString(string iStringName)
          {
               string ms_ReturnVal = null;

               String lang = GetPlatformCurrentLanguage();

               LangResourceManager resourceManager = LangResourceManager.Instance;
               resourceManager.Initialize(lang);
               ms_ReturnVal = resourceManager.GetString(iStringName);
               
               return ms_ReturnVal;
          }

          public bool ignoreUpdateVersion(string updateVersion)
          {
               bool boolIgnoreVersion = false;

               // An empty updateVersion also counts as ignored when no value is stored, because
               // getIgnoreUpdateVersion then returns an empty string.
               if (updateVersion == getIgnoreUpdateVersion())
                    return true;
               else
                    return boolIgnoreVersion;

          }

          /// <summary>
          /// Returns the stored "IgnoreUpdate" value, or an empty string when the key or value is
          /// absent; the cast throws if the stored value is not a string.
          /// </summary>
          public static string getIgnoreUpdateVersion()
          {

               string data = "";
               string registryKey = @"SOFTWARE\SolidWorks\3DEXPERIENCEMarketplaceAddin";
               using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryKey))
               {
                    if (key != null)
                    {
                         Object updateVersion = key.GetValue("IgnoreUpdate");

                         if (updateVersion != null)
                         {
                              data = (string)updateVersion;
                         }
                    }
               }
               return data;
          }

          /// <summary>
          /// Writes mNewAddinVersion, so it records an empty string when no update check has
          /// succeeded in this process.
          /// </summary>
          public void setIgnoreUpdateVersion()
          {
               string registryKey = @"SOFTWARE\SolidWorks\3DEXPERIENCEMarketplaceAddin";
               using (RegistryKey key = Registry.CurrentUser.CreateSubKey(registryKey))
               {
                    if (key != null)
                    {
                         key.SetValue("IgnoreUpdate", mNewAddinVersion);

                    }
               }
          }

          /// <summary>
          /// Returns a query-style string; on success with a newer version it reads
          /// "updateRequired=True&amp;mandatory=False&amp;newVersion=7.2.0", otherwise
          /// "updateRequired=False".
          /// </summary>
          public string updateMarketPlaceAddin(String dllVersion)
          {
               string retdata = "updateRequired=False";

               // Used only when developer is using a urn to test
               string mMakeTestVer = System.Environment.GetEnvironmentVariable("SWMarketplaceAddinUpdateVersion");
               if (mMakeTestVer != null && mMakeTestVer.Length > 0)
                    dllVersion = mMakeTestVer;

               // One fixed installed version returns the no-update answer before any request is
               // made.
               if (dllVersion == "6.26.0.8")
                    return retdata;
               else
               {
                    dllVersion = dllVersion.Replace(".0.", ".");
                    HttpWebRequest myReqUpdate = (HttpWebRequest)WebRequest.Create("http://updates.cadvendor.example/plugins/download-information.cfc?method=marketplaceReport&getNotes=1");
                    SWXHTTPUtils.SWXHTTPService.SetProxy(ref myReqUpdate);
                    myReqUpdate.Method = "GET";
                    myReqUpdate.ContentType = "text/plain; charset=utf-8";
                    myReqUpdate.Accept = "*/*";
                    myReqUpdate.Headers.Add("Accept-Language", "en-US,en;q=0.8");
                    bool mandatoryUpdate = false;
                    try
                    {
                         WebResponse myWebResponseUpdate = myReqUpdate.GetResponse();
                         Stream responseStreamUpdate = myWebResponseUpdate.GetResponseStream();
                         StreamReader responseStreamReaderUpdate = new StreamReader(responseStreamUpdate);


                         string updateResult = responseStreamReaderUpdate.ReadToEnd();
                         responseStreamReaderUpdate.Close();
                         myWebResponseUpdate.Close();
                         // Fields must start with their prefix: "v=" gives the new version, "u="
                         // is mandatory when it contains "mandatory", and "f=" gives the installer
                         // URL.
                         string[] arrUpdate = updateResult.Split(',');

                         foreach (string s in arrUpdate)
                         {
                              if (s.IndexOf("v=") == 0)
                              {
                                   mNewAddinVersion = s.Substring(2, s.Length - 2);
                              }
                              if (s.IndexOf("u=") == 0)
                              {
                                   mandatoryUpdate = s.IndexOf("mandatory") > 0;
                              }
                              if (s.IndexOf("f=") == 0)
                              {
                                   updateMPPath = s.Substring(2, s.Length - 2);
                              }
                         }

                         bool updateRequired = false;
                         // No comparison is made when the user chose to ignore exactly this
                         // version.
                         if (getIgnoreUpdateVersion() != mNewAddinVersion)
                         {
                              string[] arrDll = dllVersion.Split('.');
                              string[] arrNew = mNewAddinVersion.Split('.');

                              // Check if the component is the same or higher
                              if (Int32.Parse(arrDll[0]) >= Int32.Parse(arrNew[0]) && Int32.Parse(arrDll[1]) > Int32.Parse(arrNew[1]))
                              {
                                        
                              }
                              else
                              {
                                   // New Verision available
                                   for (int i = 0; i < arrDll.Length && i < arrNew.Length; i++)
                                   {
                                        // A non-numeric component makes Int32.Parse throw, and the
                                        // catch below returns the no-update default.
                                        if (Int32.Parse(arrNew[i]) > Int32.Parse(arrDll[i]))
                                        {
                                             updateRequired = true;
                                             break;
                                        }
                                        else if (Int32.Parse(arrNew[i]) < Int32.Parse(arrDll[i]))
                                             break; // the installed version is newer at this component
                                   }
                              }
                         }

                         if (updateRequired)
                         {

                              // Used only when developer is using a urn to test
                              string mMakeTestMandatory = System.Environment.GetEnvironmentVariable("SWMarketplaceAddinUpdateMandatory");
                              // Setting this variable to "1" forces the mandatory flag on whatever
                              // the server said.
                              if (mMakeTestMandatory == "1")
                                   mandatoryUpdate = true;

                              // Boolean ToString gives "True" or "False", so mandatory appears
                              // capitalized in the result.
                              retdata = "updateRequired=True&mandatory=" + mandatoryUpdate.ToString() + "&newVersion=" + mNewAddinVersion;
                         }



                    }
                    catch (Exception)
                    {

                    }

                    // Network or parse failures still land here with the default
                    // "updateRequired=False".
                    return retdata;
               }

          }


          /// <summary>
          /// Asks for confirmation, asks again when any open document has unsaved changes, then
          /// downloads and unzips the installer, launches Setup.exe and exits SolidWorks; all
          /// exceptions are swallowed, so a failure at any step simply ends the method.
          /// </summary>
          public void updateMP(System.Object iSWApp)
          {
               try
               {
                    string instMessage = LangResourceManager.Instance.GetString("MandUpdateMsg1");
                    DialogResult formresult = System.Windows.Forms.MessageBox.Show(instMessage, "SOLIDWORKS", MessageBoxButtons.OKCancel);

                    if (formresult == DialogResult.OK)
                    {

                         mSwApp = (ISldWorks)iSWApp;
                         ModelDoc2 swModel;
                         int nDocsCt = mSwApp.GetDocumentCount();
                         var docs = (object[])mSwApp.GetDocuments();
                         // Each document goes through an as-cast to ModelDoc2, and the first one
                         // with unsaved changes triggers the second prompt.
                         for (int i = 0; i < nDocsCt; i++)
                         {
                              swModel = docs[i] as ModelDoc2;
                              if (swModel.GetSaveFlag() == true)
                              {
                                   instMessage = LangResourceManager.Instance.GetString("MandUpdateMsg2");
                                   formresult = System.Windows.Forms.MessageBox.Show(instMessage, "SOLIDWORKS", MessageBoxButtons.OKCancel);
                                   break;
                              }
                         }

                         // When the second prompt was shown, its answer replaces the first one
                         // here.
                         if (formresult == System.Windows.Forms.DialogResult.OK)
                         {
                              // Create installer directory if it does not exist
                              string installFolder = GetInstallerFolder();
                              if (!Directory.Exists(installFolder))
                              {
                                   Directory.CreateDirectory(installFolder);
                              }
                              // Download MP installer
                              System.Net.WebClient Client = new System.Net.WebClient();
                              // Depends on updateMPPath from an earlier update check; an empty
                              // path makes the Uri constructor throw, which the outer catch
                              // absorbs.
                              Uri mpInstURL = new Uri(updateMPPath);
                              string fileLocation = installFolder + "\\" + Path.GetFileName(mpInstURL.LocalPath);
                              Client.DownloadFile(mpInstURL, fileLocation);

                              // Unzip MP installer
                              string ExtractPath = Path.ChangeExtension(fileLocation, null);

                              string setupExe = "";
                              string mpSetUpFile = "Setup.exe";

                              using (var zipFile = ZipFile.OpenRead(fileLocation))
                              {
                                   try
                                   {
                                        // An existing folder from an earlier run is used as it is,
                                        // with no new extraction.
                                        if (!System.IO.Directory.Exists(ExtractPath))
                                             System.IO.Compression.ZipFile.ExtractToDirectory(fileLocation, ExtractPath);

                                        if (System.IO.File.Exists(ExtractPath + @"\" + mpSetUpFile))
                                             setupExe = ExtractPath + @"\" + mpSetUpFile;
                                   }
                                   catch (Exception)
                                   {
                                   }
                              }

                              // Launch the installer
                              if (!String.IsNullOrEmpty(setupExe))
                              {
                                   ProcessStartInfo processInfo;
                                   Process proc;

                                   processInfo = new ProcessStartInfo();
                                   // The installer is started through the shell and its process
                                   // handle is released at once, without waiting for it to finish.
                                   processInfo.UseShellExecute = true;
                                   processInfo.FileName = setupExe;

                                   proc = Process.Start(processInfo);
                                   proc.Close();
                                   proc.Dispose();

                                   // Terminate SW
                                   mSwApp = (ISldWorks)iSWApp;
                                   // After ExitApp is requested, execution still continues to the
                                   // registry cleanup below.
                                   mSwApp.ExitApp();
                              }

                              // In any case, clean registry key
                              RegistryKey theKey = Registry.CurrentUser.OpenSubKey("Software\\SolidWorks\\3DEXPERIENCEMarketplaceAddin", true);
                              if (theKey != null)
                              {
                                   theKey.DeleteValue("FreshInstallofMarketplace", false);
                                   theKey.DeleteValue("IgnoreMarketplaceWelcomePage", false);
                                   theKey.Close();
                              }


                         }
                    }
               }
               catch (Exception)
               {
               }
          }

          public bool ConnectToAddin(object addinManager)
          {
               // Replaces any earlier static component, so all instances share the latest one.
               mSWAddinComponent = new SWAddinComponent();
               return mSWAddinComponent.ConnectToAddin(addinManager);
          }

          public bool DisconnectFromAddin()
          {
               // ConnectToAddin must have run first, since the field is used without a null check.
               bool disconnectResult = mSWAddinComponent.DisconnectFromAddin();
               mSWAddinComponent = null;
               return disconnectResult;
          }
          
          // Used only when developer is using a urn to test
          public static string getMakeTestUrl()
          {
               // A non-empty value replaces the base URL of the quote link built in
               // saveFileTo3DDrive.
               string mMakeTestURL = "";
               string mURLType = System.Environment.GetEnvironmentVariable("SW3DEXPERIENCEAddin_MakeTestURL");
               if (mURLType != null && mURLType.Length > 0)
                    mMakeTestURL = mURLType;
               return mMakeTestURL;
          }
     }
}
