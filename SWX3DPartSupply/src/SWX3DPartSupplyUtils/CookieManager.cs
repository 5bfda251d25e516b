namespace SWX3DPartSupplyUtils
{
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The cookies the system browser holds for an address, read through wininet.
    /// </summary>
    public class CookieManager
    {
        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetCookie(string lpszUrl, string lpszCookieName,
        System.Text.StringBuilder lpszCookieData, ref int lpdwSize);

        /// <summary>
        /// "name=value; name2=value2", or "" when there are none. The first call asks for the
        /// size, the second reads.
        /// </summary>
        public string GetURLCookies(string url)
        {
            int size = 0;
            if (!InternetGetCookie(url, null, null, ref size) || size <= 0)
                return "";

            StringBuilder cookieData = new StringBuilder(size);
            if (!InternetGetCookie(url, null, cookieData, ref size))
                return "";
            return cookieData.ToString();
        }
    }
}
