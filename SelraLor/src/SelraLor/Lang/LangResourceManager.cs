/*
 * Looks up localized strings by culture. Resource managers come from generated classes found
 * through reflection by culture name, and a default English resource manager serves as the
 * fallback. Both GetString overrides go through InternalGetString. It asks GetResourceManager for
 * the culture, walking up to parent cultures, and reads that manager's property through
 * GetResourceManagerProperty. If nothing is found it uses the default manager. Initialize must run
 * first, because it loads that default manager and sets the current thread's culture from a
 * language code. Instance keeps one shared object, created on first use.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Globalization;
using System.Resources;

namespace SelraLor.Lang
{
	class LangResourceManager : System.Resources.ResourceManager
	{
        /// <summary>
        /// Two-letter language that DefaultMessage compares the current UI culture against.
        /// </summary>
        public static string DefaultLang = "en";
        public static string DefaultCultureName = "en-US";

		public LangResourceManager()
			: base()
		{
		}

        /// <summary>
        /// Fallback manager used when no culture-specific string is found; it stays null until
        /// Initialize loads it.
        /// </summary>
        private ResourceManager defaultRes = null;
        public ResourceManager DefaultResourceManager {
            get { return defaultRes; }
            set { defaultRes = value; }
        }

        public override string GetString(string name)
        {
            // A null culture means the current thread's UI culture.
            return InternalGetString(name, null, false);
        }

        private bool init = false; //for future use

        public override string GetString(string name, CultureInfo culture)
        {
            return InternalGetString(name, culture, false);
        }

		/// <summary>
		/// Resolves a string in three steps: the culture's own manager (or a parent's), then
		/// defaultRes, then null. When passCulture is false, the found manager resolves with the
		/// thread's UI culture rather than the given one. Every exception is swallowed. A
		/// MissingManifestResourceException still falls through to defaultRes, but any other
		/// exception skips the fallback and returns null.
		/// </summary>
		public string InternalGetString(string name, CultureInfo culture, bool passCulture)
		{
			string result = null;

			try
			{
                if(culture == null) culture = Thread.CurrentThread.CurrentUICulture;
				try			// soak up failures of missing resource systems
				{
					ResourceManager rs = GetResourceManager(culture, true);
					
					if (rs != null)
						result = passCulture ? rs.GetString(name, culture) : rs.GetString(name);
				}
				catch (MissingManifestResourceException)
				{
				}

				// Reached on a missing key or a missing culture manager alike, so any lookup miss
				// ends at the default English strings.
				if (result == null && defaultRes != null)
				   	result = defaultRes.GetString(name);
			}
			catch
			{
				// do nothing
			}
			
			return result;
		}

        /// <summary>
        /// Maps a lowercase language name to its ISO 639-2 code and returns "" for unknown names.
        /// Matching is case-sensitive, so only the capitalized "Turkish" matches for Turkish.
        /// chinese is written only for the two Chinese names: CHS for simplified, CHT for
        /// traditional. Otherwise it keeps the caller's value.
        /// </summary>
        private string ThreeLetterISOLanguageName(string language, ref string chinese)
        {
            string result = "";
            switch (language)
            {
                case "japanese":
                    result = "jpn";
                    break;
                case "french":
                    result = "fra";
                    break;
                case "polish":
                    result = "pol";
                    break;
                case "czech":
                    result = "ces";
                    break;
                case "german":
                    result = "deu";
                    break;
                case "spanish":
                    result = "spa";
                    break;
                case "italian":
                    result = "ita";
                    break;
                case "russian":
                    result = "rus";
                    break;
                case "chinese-simplified":
                    result = "zho";
                    chinese = "CHS";
                    break;
                case "chinese":
                    result = "zho";
                    chinese = "CHT";
                    break;
                case "korean":
                    result = "kor";
                    break;
                case "portugese-brazilian":
                    result = "por";
                    break;
                case "Turkish":
                    result = "tur";
                    break;
                default:
                    break;
            }
            return result;
        }
        /// <summary>
        /// Maps a language code to the three-letter code that Initialize switches on; unknown codes
        /// give "". Both "pt" and "pt-BR" give "por". The Chinese cases also set chinese, which
        /// Initialize later reads to choose between zh-CN and zh-TW.
        /// </summary>
        private string TwoLetterISOLanguageName(string language, ref string chinese)
        {
            string result = "";
            switch (language)
            {
                case "en":
                    result = "eng";
                    break;
                case "it":
                    result = "ita";
                    break;
                case "es":
                    result = "spa";
                    break;
                case "ja":
                    result = "jpn";
                    break;
                case "fr":
                    result = "fra";
                    break;
                case "de":
                    result = "deu";
                    break;
                case "ko":
                    result = "kor";
                    break;
                case "ru":
                    result = "rus";
                    break;
                case "pt-BR":
                    result = "por";
                    break;
                case "pt":
                    result = "por";
                    break;
                case "pl":
                    result = "pol";
                    break;
                case "cs":
                    result = "ces";
                    break;
                case "zh-TW":
                    result = "zho";
                    chinese = "CHT";
                    break;
                case "zh":
                    result = "zho";
                    chinese = "CHS";
                    break;
                case "tr":
                    result = "tur";
                    break;
                default:
                    break;
            }
            return result;
        }
       
        /// <summary>
        /// Sets the current thread's culture and UI culture from a language code and loads the
        /// default English manager. Any failure is swallowed, leaving the thread culture unchanged.
        /// Example: "zh-TW" gives language3 "zho" with localLanguage "CHT", so the culture becomes
        /// zh-TW.
        /// </summary>
        public void Initialize(string language)
        {
         	try
		    {
                try
                {
                    // Reads the static ResourceManager property of the generated en-US class; this
                    // becomes the fallback for InternalGetString.
                    PropertyInfo rmProp = typeof(SelraLor.Lang.en_US._3DPrintResources_en_US).GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (rmProp != null)
                        defaultRes = rmProp.GetValue(null, null) as ResourceManager;
                }
                catch { }

                string culture = "en-US";
                string language3 = "eng";
                // Starts from the system culture's Windows code, so for "en" or any unknown code a
                // Chinese system still selects its own script.
                string localLanguage = System.Globalization.CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName;
                // "en" means follow the operating system culture. On a German system this yields
                // "deu" and therefore de-DE.
                if (language == "en")
                    language3 = System.Globalization.CultureInfo.CurrentCulture.ThreeLetterISOLanguageName;
                else
                    language3 = TwoLetterISOLanguageName(language, ref localLanguage);

                // Unknown codes also fall back to the system culture's language.
                if (language3 == "")
                    language3 = System.Globalization.CultureInfo.CurrentCulture.ThreeLetterISOLanguageName;
                switch (language3)
                {
                    case "jpn":
                        culture = "ja-JP";
                        break;
                    case "fra":
                        culture = "fr-FR";
                        break;
                    case "pol":
                        culture = "pl-PL";
                        break;
                    case "ces":
                        culture = "cs-CZ";
                        break;
                    case "deu":
                        culture = "de-DE";
                        break;
                    case "spa":
                        culture = "es-ES";
                        break;
                    case "ita":
                        culture = "it-IT";
                        break;
                    case "rus":
                        culture = "ru-RU";
                        break;
                    case "zho":
                        // With "zho" but neither CHS nor CHT, culture stays en-US.
                        switch (localLanguage)
                        {
                            case "CHS":
                                culture = "zh-CN";
                                break;
                            case "CHT":
                                culture = "zh-TW";
                                break;
                            default:
                                break;
                        }
                        break;
                    case "kor":
                        culture = "ko-KR";
                        break;
                    case "por":
                        culture = "pt-BR";
                        break;
                    case "tur":
                        culture =  "tr-TR";
                        break;
                    // Any other language, including "eng", keeps en-US.
                    default:
                        break;
                }
                if (!string.IsNullOrEmpty(culture))
                {
                    CultureInfo ci = new System.Globalization.CultureInfo(culture);
                    // Only the calling thread is changed; threads started elsewhere keep their own
                    // cultures.
                    Thread.CurrentThread.CurrentCulture = ci;
                    Thread.CurrentThread.CurrentUICulture = ci;
                }
            }
            catch
            {
               // do nothing
            }
        }

        private static LangResourceManager instance = null;

        /// <summary>
        /// Lazily creates one shared instance on first read; the setter can replace it.
        /// </summary>
        public static LangResourceManager Instance 
        { get { if(instance == null) instance = new LangResourceManager(); return instance; } set { instance = value; } }

        public static string DefaultMessage(string msg, string alt)

        {
            // Returns msg when the UI culture's language is English, otherwise alt.
            return Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == DefaultLang ? msg : alt;
        }

        //Tries to find a specific resource manager for the given culture. 
        public static ResourceManager GetResourceManager(CultureInfo culture, bool tryParents)
        {
            ResourceManager rm = null;

            try
            {
                CultureInfo currentCultureTmp = culture;
                // A null culture means the current thread's UI culture.
                if (currentCultureTmp == null) currentCultureTmp = Thread.CurrentThread.CurrentUICulture;
                while (true)
                {
                    string resourceClassName = CultureNameToClassName(currentCultureTmp.Name);

                    // Example: "pt-BR" becomes "SelraLor.Lang.pt_BR._3DPrintResources_pt_BR",
                    // which matches the generated class's namespace and name.
                    string qualifiedClassName = typeof(LangResourceManager).Namespace + "." + resourceClassName + "._3DPrintResources_" + resourceClassName;

                    // Example: for pt-BR with no pt_BR class, rm is null, so the loop retries with
                    // parent "pt". The parent of "pt" is the invariant culture, whose name is
                    // empty, so the loop stops and null is returned.
                    rm = GetResourceManagerProperty(qualifiedClassName);
                    // The empty-name check stops at the invariant culture, and the same-name check
                    // guards against a culture that is its own parent.
                    if (rm == null && tryParents && currentCultureTmp.Parent != null && currentCultureTmp.Parent.Name.Length > 0 && currentCultureTmp.Parent.Name != currentCultureTmp.Name)
                    {
                        currentCultureTmp = currentCultureTmp.Parent;
                        continue;
                    }
                    break;
                }
            }
            catch
            { /* no worries, we'll get it from the main 3DPrintResources ResourceManager */
            }
            return rm;
        }

        /// <summary>
        /// Returns the static ResourceManager property of the named type, public or not, or null.
        /// Null covers an unknown type, a missing property, and a value that fails the cast. The
        /// name has no assembly part, so Type.GetType searches only the executing assembly and
        /// mscorlib.
        /// </summary>
        public static ResourceManager GetResourceManagerProperty(string typeName)
        {
            ResourceManager rm = null;
            try
            {
                Type resources = Type.GetType(typeName);
                if (resources != null)
                {
                    PropertyInfo rmProp = resources.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (rmProp != null)
                        rm = (ResourceManager)rmProp.GetValue(null, null);
                }
            }
            catch
            { /* no worries, we'll get it from the main 3DPrintResources ResourceManager */
            }
            return rm;
        }

        public static String CultureNameToClassName(String cultureName)
        {
            // Example: "zh-TW" becomes "zh_TW", a valid namespace and identifier part.
            return (cultureName.Replace('-', '_'));
        }

    }
}
