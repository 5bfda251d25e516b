/*
 * Supplies localized strings for the updater. Each static property asks the single private
 * instance for a named string. InternalGetString picks a culture and gets a manager from
 * GetResourceManager, which turns the culture name into a generated resource class name and reads
 * that class's static ResourceManager through reflection, falling back to en-US. Lookups never
 * throw: any failure or unknown name comes back as null. GetLocale separately maps the current
 * culture's language to one of a fixed set of locale names.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Text;
namespace LorviNix.lang
{
    class LangResourceManager : ResourceManager
    {
        /// <summary>
        /// The en-US fallback culture. GetResourceManager compares against this exact object to end
        /// its fallback.
        /// </summary>
        private static CultureInfo Culture_en_US = new CultureInfo("en-US");

        public static string Missing3DEXPERIENCELauncherTitle
        {
            get
            {
                return instance.GetString("Missing3DEXPERIENCELauncherTitle");
            }
        }

        public static string Missing3DEXPERIENCELauncher1
        {
            get
            {
                return instance.GetString("Missing3DEXPERIENCELauncher1");
            }
        }

        public static string Missing3DEXPERIENCELauncher2
        {
            get
            {
                return instance.GetString("Missing3DEXPERIENCELauncher2");
            }
        }

        public static string Missing3DEXPERIENCELauncher3
        {
            get
            {
                return instance.GetString("Missing3DEXPERIENCELauncher3");
            }
        }

        public static string Missing3DEXPERIENCELauncher4
        {
            get
            {
                return instance.GetString("Missing3DEXPERIENCELauncher4");
            }
        }

        public static string Missing3DEXPERIENCELauncher5
        {
            get
            {
                return instance.GetString("Missing3DEXPERIENCELauncher5");
            }
        }

        public static string Uninstalling
        {
            get
            {
                return instance.GetString("Uninstalling");
            }
        }

        /// <summary>
        /// Created when the class is first used, and all the static properties above read through
        /// it. The constructor is private, so other classes cannot create another.
        /// </summary>
        static LangResourceManager instance = new LangResourceManager();

        private LangResourceManager()
        {
        }

        public override string GetString(string name)
        {
            return this.InternalGetString(name, null, false);
        }

        public override string GetString(string name, CultureInfo culture)
        {
            return this.InternalGetString(name, culture, false);
        }

        /// <summary>
        /// The culture only chooses which resource class is used. With passCulture false, the found
        /// manager resolves the name against the thread's UI culture, not against the culture
        /// passed in.
        /// </summary>
        public string InternalGetString(string name, CultureInfo culture, bool passCulture)
        {
            string localeString = null;
            try
            {
                // CurrentCulture, not the UI culture, is the default here.
                if (culture == null)
                    culture = CultureInfo.CurrentCulture;
                try
                {
                    ResourceManager resourceManager = GetResourceManager(culture);
                    if (resourceManager != null)
                        localeString = passCulture ? resourceManager.GetString(name, culture) : resourceManager.GetString(name);
                }
                catch
                {
                }
            }
            catch
            {
            }
            return localeString;
        }

        public static ResourceManager GetResourceManager(CultureInfo culture)
        {
            ResourceManager resourceManager = null;
            try
            {
                if (culture == null)
                    culture = CultureInfo.CurrentCulture;
                string cultureName = CultureNameToClassName(culture.Name);
                // For en-US this builds LorviNix.lang.en_US.resources, the generated class whose
                // static ResourceManager is read.
                resourceManager = GetResourceManagerProperty(typeof(LangResourceManager).Namespace + "." + cultureName + ".resources");
                // There is no parent walk, so de-AT goes straight to en-US and never tries de.
                // CultureInfo has no != overload, so this compares references. The recursive call
                // passes Culture_en_US itself, fails this test and stops after one level,
                // returning null if no en_US class exists.
                if (resourceManager == null && culture != Culture_en_US)
                    resourceManager = GetResourceManager(Culture_en_US);
                
                return resourceManager;
            }
            catch
            {
            }
            return resourceManager;
        }

        public static ResourceManager GetResourceManagerProperty(string typeName)
        {
            ResourceManager resourceManager = null;
            try
            {
                // Without an assembly name, Type.GetType searches only the calling assembly and
                // mscorlib.
                Type type = Type.GetType(typeName);
                if (type != null)
                {
                    // NonPublic is included because the generated property is internal.
                    PropertyInfo property = type.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    if (property != null)
                        resourceManager = (ResourceManager)property.GetValue(null, null);
                }
            }
            catch
            {
            }
            return resourceManager;
        }

        public static string CultureNameToClassName(string cultureName)
        {
            // For example, "en-US" becomes "en_US", the namespace segment of the resource class.
            return cultureName.Replace('-', '_');
        }

        public static string GetLocale()
        {
            string locale = "en-US";
            // This reads CurrentCulture's language, and any language not listed, English included,
            // returns en-US.
            switch (CultureInfo.CurrentCulture.ThreeLetterISOLanguageName)
            {
                case "jpn":
                    locale = "ja-JP";
                    break;
                case "fra":
                    locale = "fr-FR";
                    break;
                case "pol":
                    locale = "pl-PL";
                    break;
                case "ces":
                    locale = "cs-CZ";
                    break;
                case "deu":
                    locale = "de-DE";
                    break;
                case "spa":
                    locale = "es-ES";
                    break;
                case "ita":
                    locale = "it-IT";
                    break;
                case "rus":
                    locale = "ru-RU";
                    break;
                case "tur":
                    locale = "tr-TR";
                    break;
                case "zho":
                    // A Chinese culture whose Windows name is neither CHS nor CHT keeps en-US.
                    switch (CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName)
                    {
                        case "CHS":
                            locale = "zh-CN";
                            break;
                        case "CHT":
                            locale = "zh-TW";
                            break;
                    }
                    break;
                case "kor":
                    locale = "ko-KR";
                    break;
                case "por":
                    // Every Portuguese culture, pt-PT included, maps to pt-BR.
                    locale = "pt-BR"; 
                    break;
            }
            return locale;
        }


    }
}
