/*
 * Chooses the thread's UI language for the part-supply add-in and resolves localized strings from
 * per-culture generated resource classes, found by reflection. Initialize maps a short language
 * code to a culture name, sets both thread cultures to it, and loads the en_US resource class as
 * the fallback manager. GetString then asks GetResourceManager for the class matching the
 * requested or current UI culture. It walks up parent cultures until a class exists. If that gives
 * nothing, it reads the fallback manager. Errors along the way are swallowed, and lookups yield
 * null instead of throwing.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace SWX3DPartSupply.Lang
{
    /// <summary>
    /// A ResourceManager subclass whose GetString overloads ignore the base lookup and route
    /// through InternalGetString.
    /// </summary>
    class LangResourceManager : ResourceManager
    {
        public static string DefaultLang = "en";
        public static string DefaultCultureName = "en-US";

        private bool init;
        /// <summary>
        /// Fallback manager read when no culture-specific class yields the string; Initialize fills
        /// it from the en_US class, and the setter can replace it.
        /// </summary>
        private System.Resources.ResourceManager defaultRes = null;
        public System.Resources.ResourceManager DefaultResourceManager
        {
            get { return defaultRes; }
            set { defaultRes = value; }
        }

        public LangResourceManager() : base()
        {
            // Gives the inherited ResourceSets table an empty Hashtable, since the parameterless
            // base constructor leaves it unset.
            ResourceSets = new Hashtable();
        }

        public override string GetString(string name)
        {
            return InternalGetString(name, null, false);
        }

        public override string GetString(string name, CultureInfo culture)
        {
            return InternalGetString(name, culture, false);
        }

        /// <summary>
        /// Returns null when neither the culture-specific manager nor the fallback holds the name,
        /// and also when any step throws. With passCulture false, the found manager resolves the
        /// name against the thread's current UI culture, not the culture argument; both GetString
        /// overrides pass false.
        /// </summary>
        public string InternalGetString(string name, CultureInfo culture, bool passCulture)
        {
            string msg = null;
            try
            {
                if (null == culture)
                {
                    culture = Thread.CurrentThread.CurrentUICulture;
                }

                try
                {
                    System.Resources.ResourceManager res = GetResourceManager(culture, true);
                    if (res != null)
                    {
                        msg = (passCulture) ? res.GetString(name, culture) : res.GetString(name);
                    }
                }
                catch (MissingManifestResourceException)
                {
                }
                // Runs both when no culture class exists and when the culture manager had no entry
                // for the name.
                if (msg == null && defaultRes != null)
                {
                    msg = defaultRes.GetString(name);
                }
            }
            catch { }
            return msg;
        }

        /// <summary>
        /// Maps full English language names to ISO three-letter codes. It sets chinese to CHS or
        /// CHT to tell the two Chinese variants apart, and returns an empty string for any name not
        /// listed.
        /// </summary>
        string ThreeLetterISOLanguageName(string language, ref string chinese)
        {
            string ThreeLetterISOLanguageName = "";
            switch (language)
            {
                case "japanese": ThreeLetterISOLanguageName = "jpn"; break;
                case "french": ThreeLetterISOLanguageName = "fra"; break;
                case "polish": ThreeLetterISOLanguageName = "pol"; break;
                case "czech": ThreeLetterISOLanguageName = "ces"; break;
                case "german": ThreeLetterISOLanguageName = "deu"; break;
                case "spanish": ThreeLetterISOLanguageName = "spa"; break;
                case "italian": ThreeLetterISOLanguageName = "ita"; break;
                case "russian": ThreeLetterISOLanguageName = "rus"; break;
                case "chinese-simplified":
                    {
                        ThreeLetterISOLanguageName = "zho";
                        chinese = "CHS";
                        break;
                    }
                case "chinese":
                    {
                        ThreeLetterISOLanguageName = "zho";
                        chinese = "CHT";
                        break;
                    }
                case "korean": ThreeLetterISOLanguageName = "kor"; break;
                case "portugese-brazilian": ThreeLetterISOLanguageName = "por"; break;
                case "Turkish": ThreeLetterISOLanguageName = "tur"; break;
            }

            return ThreeLetterISOLanguageName;
        }
        /// <summary>
        /// Maps a short language tag to the three-letter code Initialize switches on. Chinese tags
        /// also set chinese, for example "zh-TW" gives "zho" and "CHT". Any tag not listed returns
        /// an empty string.
        /// </summary>
        string TwoLetterISOLanguageName(string language, ref string chinese)
        {
            string ThreeLetterISOLanguageName = "";
            switch (language)
            {
                case "en": ThreeLetterISOLanguageName = "eng"; break;
                case "it": ThreeLetterISOLanguageName = "ita"; break;
                case "es": ThreeLetterISOLanguageName = "spa"; break;
                case "ja": ThreeLetterISOLanguageName = "jpn"; break;
                case "fr": ThreeLetterISOLanguageName = "fra"; break;
                case "de": ThreeLetterISOLanguageName = "deu"; break;
                case "ko": ThreeLetterISOLanguageName = "kor"; break;
                case "ru": ThreeLetterISOLanguageName = "rus"; break;
                case "pt-BR": ThreeLetterISOLanguageName = "por"; break;
                case "pt": ThreeLetterISOLanguageName = "por"; break;
                case "pl": ThreeLetterISOLanguageName = "pol"; break;
                case "cs": ThreeLetterISOLanguageName = "ces"; break;
                case "zh-TW":
                    {
                        ThreeLetterISOLanguageName = "zho";
                        chinese = "CHT";
                        break;
                    }
                case "zh":
                    {
                        ThreeLetterISOLanguageName = "zho";
                        chinese = "CHS";
                        break;
                    }
                case "tr": ThreeLetterISOLanguageName = "tur"; break;
            }
            return ThreeLetterISOLanguageName;
        }

        /// <summary>
        /// Picks and applies the thread culture, defaulting to en-US. Example: "pt" gives "por",
        /// then "pt-BR". With "en", the operating system culture decides, so on a German system the
        /// thread becomes de-DE. Codes with no case in the switch leave en-US.
        /// </summary>
        public void Initialize(string language)
        {
            try
            {
                try
                {
                    // Reading the static ResourceManager property by reflection also reaches a
                    // non-public generated accessor; failure only leaves defaultRes as it was.
                    System.Reflection.PropertyInfo propInfo = typeof(SWX3DPartSupply.Lang.en_US.PartSupplyResources_en_US).GetProperty("ResourceManager",
                              System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                    if (propInfo != null)
                    {
                        defaultRes = propInfo.GetValue(null, null) as System.Resources.ResourceManager;
                    }
                }
                catch
                { }

                string newCulture = "en-US";
                string language3Letter = "eng";
                // Preset from the Windows language name so that a "zho" code reached through the
                // system culture can still be told apart as CHS or CHT; a "zho" with neither value
                // keeps en-US.
                string chinese = System.Globalization.CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName;
                if (language != "en")
                    language3Letter = TwoLetterISOLanguageName(language, ref chinese);
                else
                    language3Letter = System.Globalization.CultureInfo.CurrentCulture.ThreeLetterISOLanguageName;

                // An unlisted tag falls back to the system culture's code instead of going
                // straight to en-US.
                if (language3Letter == "")
                    language3Letter = System.Globalization.CultureInfo.CurrentCulture.ThreeLetterISOLanguageName;
                switch (language3Letter)
                {
                    case "jpn": { newCulture = "ja-JP"; break; }
                    case "fra": { newCulture = "fr-FR"; break; }
                    case "pol": { newCulture = "pl-PL"; break; }
                    case "ces": { newCulture = "cs-CZ"; break; }
                    case "deu": { newCulture = "de-DE"; break; }
                    case "spa": { newCulture = "es-ES"; break; }
                    case "ita": { newCulture = "it-IT"; break; }
                    case "rus": { newCulture = "ru-RU"; break; }
                    case "zho":
                        {
                            if (chinese == "CHS")
                                newCulture = "zh-CN";
                            else if (chinese == "CHT")
                                newCulture = "zh-TW";
                            break;
                        }
                    case "kor": { newCulture = "ko-KR"; break; }
                    case "por": { newCulture = "pt-BR"; break; }
                    case "tur": { newCulture = "tr-TR"; break; }
                }

                if (!string.IsNullOrEmpty(newCulture))
                {
                    // Both cultures are set, so number formatting and resource lookup through
                    // CurrentUICulture follow the chosen language.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(newCulture);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(newCulture);
                }
            }
            catch { }
        }

        static LangResourceManager instance;
        /// <summary>
        /// Lazily creates one shared instance on first read; the setter lets callers swap it.
        /// </summary>
        public static LangResourceManager Instance
        {
            get
            {
                if (null == instance)
                {
                    instance = new LangResourceManager();
                }
                return instance;
            }
            set { instance = value; }
        }

        /// <summary>
        /// Chooses between two literal texts by whether the current UI language is "en", with no
        /// resource lookup.
        /// </summary>
        public static string DefaultMessage(string msg, string alt)
        {
            if (Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName == DefaultLang)
            {
                return msg;
            }
            else
            {
                return alt;
            }
        }

        /// <summary>
        /// Builds a type name from the culture and reads its ResourceManager property. Example:
        /// de-DE looks for "SWX3DPartSupply.Lang.de_DE.PartSupplyResources_de_DE". If that fails
        /// and tryParents is set, it retries with "de". It stops at the invariant culture (empty
        /// name) or a parent equal to itself. Without tryParents, one attempt is made.
        /// </summary>
        public static System.Resources.ResourceManager GetResourceManager(CultureInfo culture, bool tryParents)
        {
            System.Resources.ResourceManager resourceManager = null;

            try
            {
                CultureInfo myCulture;

                myCulture = (culture == null) ? System.Threading.Thread.CurrentThread.CurrentUICulture : culture;

                do
                {
                    string className = CultureNameToClassName(myCulture.Name);
                    resourceManager = GetResourceManagerProperty(typeof(LangResourceManager).Namespace + "." + className
                        + ".PartSupplyResources_" + className);
                    if (null == resourceManager)
                    {
                        if (tryParents)
                        {
                            if (null != myCulture.Parent && myCulture.Parent.Name.Length > 0 && myCulture.Parent.Name != myCulture.Name)
                            {
                                myCulture = myCulture.Parent;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                } while (null == resourceManager && tryParents);
            }
            catch
            {
            }
            return resourceManager;
        }

        public static System.Resources.ResourceManager GetResourceManagerProperty(string typeName)
        {
            System.Resources.ResourceManager resourceManager = null;
            try
            {
                // A name without an assembly qualifier is searched in the calling assembly and
                // mscorlib, so the resource classes must live in this assembly.
                Type type = Type.GetType(typeName);

                if (null != type)
                {
                    System.Reflection.PropertyInfo propInfo = type.GetProperty("ResourceManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

                    if (null != propInfo)
                    {
                        resourceManager = propInfo.GetValue(null, null) as System.Resources.ResourceManager;
                    }
                }
            }
            catch { }
            return resourceManager;
        }

        /// <summary>
        /// Turns a culture name into the namespace and class suffix used by the generated resource
        /// classes, for example "pt-BR" to "pt_BR".
        /// </summary>
        public static string CultureNameToClassName(string cultureName)
        {
            return cultureName.Replace('-', '_');
        }
    }
}
