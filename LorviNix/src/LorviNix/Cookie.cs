/*
 * Holds a cookie's name, value and domain, and converts it either to a small JSON object or to a
 * System.Net.Cookie.
 */
using System.Collections.Generic;

namespace LorviNix
{
    // Cookie object exported by SwCEF in a JSON structure
    class Cookie
    {
        public string Name { get; private set; }
        public string Value { get; private set; }
        public string Domain { get; private set; }

        public Cookie(string name, string value, string domain)
        {
            Name = name;
            Value = value;
            Domain = domain;
        }

        /// <summary>
        /// Adds a quoted pair for each property that is not null and skips the rest, so a cookie
        /// with only Name "a" and Value "b" becomes {"name":"a","value":"b"} and an all-null cookie
        /// becomes {}.
        /// </summary>
        public string ToJson()
        {
            var properties = new List<string>();
            if (Name != null)
                properties.Add("\"name\":\"" + Name + "\"");
            if (Value != null)
                properties.Add("\"value\":\"" + Value + "\"");
            if (Domain != null)
                properties.Add("\"domain\":\"" + Domain + "\"");

            return "{" + string.Join(",", properties) + "}";
        }

        /// <summary>
        /// The path is always "/" whatever the cookie held.
        /// </summary>
        public System.Net.Cookie ToSystemNetCookie()
        {
            return new System.Net.Cookie(Name, Value, "/", Domain);
        }
    }

}
