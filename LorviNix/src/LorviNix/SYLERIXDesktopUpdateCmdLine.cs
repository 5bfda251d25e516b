/*
 * Reads the process command line once, when the type is first used, into three known options given
 * as "--name value" pairs with names matched case-insensitively. Values are then read by enum
 * name, and IsValid reports whether all three were supplied.
 */
using System;
using System.Collections.Specialized;

namespace LorviNix
{
    public class SYLERIXDesktopUpdateCmdLine
    {
        public enum Names
        {
            AppName,
            AppDisplay,
            IFWeUrl
        }

        /// <summary>
        /// All three keys start out empty, so IsValid stays false until every option has a value.
        /// </summary>
        private StringDictionary Options = new StringDictionary()
        {
            { SYLERIXDesktopUpdateCmdLine.Names.AppName.ToString().ToLower(), String.Empty },
            { SYLERIXDesktopUpdateCmdLine.Names.IFWeUrl.ToString().ToLower(), String.Empty },
            { SYLERIXDesktopUpdateCmdLine.Names.AppDisplay.ToString().ToLower(), String.Empty }
        };

        private SYLERIXDesktopUpdateCmdLine()
        {
            string[] CmdArgs = Environment.GetCommandLineArgs();
            string CurrentOption = null;

            // The first element is the executable path, which is skipped because no option is
            // pending yet. For "--AppName X --foo Y --IFWeUrl Z", appname becomes X, Y is dropped
            // and ifweurl becomes Z. A repeated option keeps its last value.
            foreach (String arg in CmdArgs)
            {
                if (arg.StartsWith("--"))
                {
                    // Replace strips every "--", so "--app--name" also matches appname.
                    string Option = arg.Replace("--", String.Empty).ToLower();
                    if (Options.ContainsKey(Option))
                    {
                        CurrentOption = Option;
                    }
                    else
                    {
                        CurrentOption = null;
                    }
                }
                else if (CurrentOption != null)
                {
                    Options[CurrentOption] = arg;
                    CurrentOption = null;
                }
            }
        }

        /// <summary>
        /// The static initializer parses the arguments before the first IsValid or GetValue call.
        /// </summary>
        private static SYLERIXDesktopUpdateCmdLine CmdLine = new SYLERIXDesktopUpdateCmdLine();

        public static Boolean IsValid()
        {
            Boolean Valid = true;

            foreach (String Value in CmdLine.Options.Values)
            {
                if (String.IsNullOrEmpty(Value))
                {
                    Valid = false;
                    break;
                }
            }

            return Valid;
        }

        /// <summary>
        /// Returns the stored value, which is empty for an option that was never given.
        /// </summary>
        public static string GetValue(SYLERIXDesktopUpdateCmdLine.Names name)
        {
            string Value = String.Empty;

            if (CmdLine.Options.ContainsKey(name.ToString().ToLower()))
            {
                Value = CmdLine.Options[name.ToString().ToLower()];
            }

            return Value;
        }
    }
}
