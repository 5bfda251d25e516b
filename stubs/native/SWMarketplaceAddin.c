/*
 * Stand-in for the host's native helper library SWMarketplaceAddin.dll, which the add-ins call
 * through DllImport to drive the host's panel, download window and browsers and to ask about the
 * platform. Built by stubs/native/Native.csproj into out/lib/libSWMarketplaceAddin.so; Mono finds it
 * on LD_LIBRARY_PATH.
 *
 * Marshalling (as the add-ins declare it, under Mono): a BSTR argument points at UTF-16 text with
 * its byte length in the 4 bytes before it; a returned BSTR is malloc'd in that layout and freed by
 * Mono; VariantBool is a 16-bit -1/0; a plain bool return is a 4-byte int; the StringBuilder of
 * GetHtmlFolder is a UTF-8 buffer of at least 4096 bytes; interface arguments are COM pointers and
 * are not called.
 *
 * Actions append one line to the log: the function name and its arguments, e.g.
 *   SWHttpService_Navigate("http://127.0.0.1/a", 1000)
 * strings in double quotes with \ " newline CR tab escaped C-style, all other text as given (UTF-8).
 *
 * Settings (environment variables) and defaults:
 *   (1/0 settings: empty means the default, "0" or "false" off, anything else on)
 *   SWMP_LOG                     log file the actions are appended to       standard error
 *   SWMP_LANGUAGE                GetPlatformCurrentLanguage                 en
 *   SWMP_HTML_FOLDER             download window's HTML folder              /tmp/partsupply/html
 *   SWMP_LOAD_MANAGER_HTML       GetPartSupplyLoadManagerHtmlFile           <SWMP_HTML_FOLDER>/loadmanager.html
 *   SWMP_LOGIN_HTML              ..._GetSWLoginHtml                         <SWMP_HTML_FOLDER>/login.html
 *   SWMP_INSTALLER_FOLDER        GetInstallerFolder                         /tmp/partsupply/installer
 *   SWMP_IS_CEF_BROWSER          IsSWCEFBrowser (1/0)                       1
 *   SWMP_COOKIES                 the browser's cookies: entries "host name=value", one a line
 *                                or separated by ';' (a host matches itself and its subdomains)   (none)
 *                                GetCEFBRowserCookies(url) answers "a=1; b=2" for the url's host;
 *                                ..._SW3DEGetPassportCASCookieFromCefBrowser(passport, tenant) answers
 *                                the passport host's CASTGC_<tenant>=..., else CASTGC...=..., else ""
 *   SWMP_PLATFORM_HOME_URL       ..._GetPlatformHomeURL                     http://127.0.0.1:8080/
 *   SWMP_PRODUCTION_PASSPORT_URL ..._GetProductionPassportURL               http://127.0.0.1:8080/iam
 *   SWMP_PARTSUPPLY_APP_ID       ..._GetPartSupplyAppID                     X3DPSLY_AP
 *   SWMP_PARTSUPPLY_PAGE_PARAMS  ..._GetPartSupplyPageParameters            (empty)
 *   SWMP_PARTSUPPLY_PREVIEW_PAGE_PARAMS  ..._GetPartSupplyPageParametersInPreviewMode  (empty)
 *   SWMP_MAKE_PAGE_PARAMS        ..._GetMakePageParameters; ClearMakePageParameters removes the
 *                                query entries it names from an address     (empty)
 *   SWMP_ADDIN_MODE_PARAM        query entry RemovePlatformURLAddinMode removes   addinmode
 *   SWMP_PREVIEW_WIDGET_MODE     ..._IsPreviewWidgetMode (1/0)              0
 *   SWMP_HAS_REGISTRY_URL        ..._HasRegistryURL (1/0)                   0
 *   SWMP_LIBCEF_VERSION_CHANGED  ..._HasSWlibcefVersionChanged (1/0)        0
 *   SWMP_USE_NATIVE_LOGIN        ..._UseSWLogin (1/0)                       0
 *   SWMP_PASSPORT_LOGIN_ALONE    ..._IsPassportLoginAlone: true for addresses containing it  (empty: never)
 *   SWMP_MARKETPLACE_WELCOME_URL ..._ShowMarketplaceWelcomePage: true for addresses containing it  (empty: never)
 *   SWMP_CAS_CLUSTER_KEY         SWHttpService_GetCASTGCClusterKey          CASTGC
 *   SWMP_WELCOME_JSON_<lang>, SWMP_WELCOME_JSON   ..._GetMarketplaceWelcomeJSON(lang)   {}
 *   SWMP_LANGUAGE_MAPPING        ..._GetSWLanguageMapping(false)            {}
 *   SWMP_SW_LANGUAGE_MAPPING     ..._GetSWLanguageMapping(true)             SWMP_LANGUAGE_MAPPING
 *   SWMP_FIND_SIMILAR_STATE      SWPartSupplyDownloadManager_OnUpdateFindSimilar   1
 *   SWMP_PDM_FILE_PATH           getPDMFilePath when the JSON has no "filePath"    (empty)
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <locale.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#include "bstr.h"

typedef int16_t VARIANT_BOOL;
typedef int BOOL;

static const char *setting(const char *name, const char *def)
{
    const char *v = getenv(name);
    return v ? v : def;
}

static int setting_on(const char *name, int def)
{
    const char *v = getenv(name);
    if (v == NULL || *v == 0)
        return def;
    return strcmp(v, "0") != 0 && strcasecmp(v, "false") != 0;
}

/* BSTR of a malloc'd UTF-8 text, which it frees. */
static BSTR bstr_free(char *s)
{
    BSTR b = bstr(s);
    free(s);
    return b;
}

static void quote(FILE *m, const char *s)
{
    fputc('"', m);
    for (; *s; s++) {
        switch (*s) {
        case '\\': fputs("\\\\", m); break;
        case '"': fputs("\\\"", m); break;
        case '\n': fputs("\\n", m); break;
        case '\r': fputs("\\r", m); break;
        case '\t': fputs("\\t", m); break;
        default: fputc(*s, m);
        }
    }
    fputc('"', m);
}

/* Appends "name(args)" to the log. fmt gives the arguments: s BSTR, b VariantBool, i int, d double. */
static void act(const char *name, const char *fmt, ...)
{
    char *line;
    size_t size;
    FILE *m = open_memstream(&line, &size);
    va_list ap;
    va_start(ap, fmt);
    fprintf(m, "%s(", name);
    for (const char *f = fmt; *f; f++) {
        if (f != fmt)
            fputs(", ", m);
        if (*f == 's') {
            char *s = utf8(va_arg(ap, BSTR));
            quote(m, s);
            free(s);
        } else if (*f == 'b') {
            fputs(va_arg(ap, int) ? "true" : "false", m);
        } else if (*f == 'i') {
            fprintf(m, "%d", va_arg(ap, int));
        } else if (*f == 'd') {
            locale_t c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0), old = uselocale(c);
            fprintf(m, "%g", va_arg(ap, double));
            uselocale(old);
            freelocale(c);
        }
    }
    va_end(ap);
    fputs(")\n", m);
    fclose(m);
    const char *path = getenv("SWMP_LOG");
    int fd = path && *path ? open(path, O_WRONLY | O_APPEND | O_CREAT, 0644) : 2;
    if (fd >= 0) {
        if (write(fd, line, size) < 0) { }
        if (fd != 2)
            close(fd);
    }
    free(line);
}

/* Host of an address: after "scheme://" up to the port or path; a bare host is taken whole. */
static char *url_host(const char *url)
{
    const char *p = strstr(url, "://");
    p = p ? p + 3 : url;
    return strndup(p, strcspn(p, ":/?#"));
}

/* A cookie's host matches itself and its subdomains ("a.b.c" matches cookie host "b.c"). */
static int host_matches(const char *host, const char *chost)
{
    if (*chost == '.')
        chost++;
    size_t h = strlen(host), c = strlen(chost);
    if (c == 0 || h < c || strcasecmp(host + h - c, chost) != 0)
        return 0;
    return h == c || host[h - c - 1] == '.';
}

/* Calls fn with each "name=value" that SWMP_COOKIES holds for the host of url, in order. */
static void each_cookie(const char *url, void (*fn)(const char *pair, void *ctx), void *ctx)
{
    char *host = url_host(url), *all = strdup(setting("SWMP_COOKIES", "")), *save = NULL;
    for (char *e = strtok_r(all, "\n;", &save); e; e = strtok_r(NULL, "\n;", &save)) {
        e += strspn(e, " \t\r");
        size_t hl = strcspn(e, " \t\r");
        if (e[hl] == 0)
            continue;
        e[hl] = 0;
        char *pair = e + hl + 1;
        pair += strspn(pair, " \t\r");
        size_t pl = strlen(pair);
        while (pl > 0 && strchr(" \t\r", pair[pl - 1]))
            pair[--pl] = 0;
        if (pl > 0 && host_matches(host, e))
            fn(pair, ctx);
    }
    free(all);
    free(host);
}

static void join_cookie(const char *pair, void *ctx)
{
    FILE *m = ctx;
    if (ftell(m) > 0)
        fputs("; ", m);
    fputs(pair, m);
}

/* Copy of url without the query entries (before any '#') whose names the '&'-separated list names. */
static char *strip_params(const char *url, const char *names)
{
    char *out;
    size_t size;
    FILE *m = open_memstream(&out, &size);
    size_t q = strcspn(url, "?#");
    fwrite(url, 1, q, m);
    const char *p = url + q, *frag = strchr(url, '#');
    char sep = '?';
    if (*p == '?') {
        p++;
        const char *end = frag ? frag : p + strlen(p);
        while (p < end) {
            size_t n = strcspn(p, "&#");
            if (p + n > end)
                n = end - p;
            size_t key = strcspn(p, "=&#");
            if (key > n)
                key = n;
            int drop = n == 0;
            for (const char *k = names; *k && !drop;) {
                size_t kl = strcspn(k, "=&");
                drop = kl == key && strncmp(k, p, key) == 0;
                k += strcspn(k, "&");
                k += *k == '&';
            }
            if (!drop) {
                fputc(sep, m);
                fwrite(p, 1, n, m);
                sep = '&';
            }
            p += n + (p + n < end);
        }
    }
    if (frag)
        fputs(frag, m);
    fclose(m);
    return out;
}

/* Value of the string member "key" in a JSON text (escapes decoded, UTF-8), or NULL. */
static char *json_string(const char *json, const char *key)
{
    size_t kl = strlen(key);
    for (const char *p = json; (p = strchr(p, '"')) != NULL; p++) {
        if (strncmp(p + 1, key, kl) != 0 || p[1 + kl] != '"')
            continue;
        const char *v = p + 2 + kl;
        v += strspn(v, " \t\r\n");
        if (*v != ':')
            continue;
        v++;
        v += strspn(v, " \t\r\n");
        if (*v != '"')
            continue;
        char *out = malloc(strlen(v) * 2 + 1), *o = out;
        for (v++; *v && *v != '"'; v++) {
            if (*v != '\\') {
                *o++ = *v;
                continue;
            }
            v++;
            if (*v == 0 || (*v == 'u' && strspn(v + 1, "0123456789abcdefABCDEF") < 4))
                break;
            if (*v == 'u') {
                uint32_t c = (uint32_t)strtoul(strndupa(v + 1, 4), NULL, 16);
                v += 4;
                if (c >= 0xD800 && c < 0xDC00 && v[1] == '\\' && v[2] == 'u' && strspn(v + 3, "0123456789abcdefABCDEF") >= 4) {
                    c = 0x10000 + ((c - 0xD800) << 10) + ((uint32_t)strtoul(strndupa(v + 3, 4), NULL, 16) - 0xDC00);
                    v += 6;
                }
                o = put_utf8(o, c);
                continue;
            }
            const char *from = "nrtbf", *to = "\n\r\t\b\f";
            const char *e = strchr(from, *v);
            *o++ = e ? to[e - from] : *v;
        }
        *o = 0;
        return out;
    }
    return NULL;
}

/* ---- download window ---- */

BOOL SWPartSupplyDownloadManager_ShowWindow(void) { act(__func__, ""); return 1; }
BOOL SWPartSupplyDownloadManager_HideWindow(void) { act(__func__, ""); return 1; }
BOOL SWPartSupplyDownloadManager_EvalJavaScript(BSTR iEvalStr) { act(__func__, "s", iEvalStr); return 1; }
BOOL SWPartSupplyDownloadManager_OnFindSimular(void) { act(__func__, ""); return 1; }

int SWPartSupplyDownloadManager_OnUpdateFindSimilar(void *swApp)
{
    return atoi(setting("SWMP_FIND_SIMILAR_STATE", "1"));
}

static const char *html_folder(void) { return setting("SWMP_HTML_FOLDER", "/tmp/partsupply/html"); }

/* Fills the caller's buffer (a StringBuilder of 4096 chars) with the HTML folder, UTF-8. */
BOOL SWPartSupplyDownloadManager_GetHtmlFolder(char *oFolder)
{
    snprintf(oFolder, 4096, "%s", html_folder());
    return 1;
}

BSTR GetPartSupplyLoadManagerHtmlFile(void)
{
    char *def;
    if (asprintf(&def, "%s/loadmanager.html", html_folder()) < 0)
        return bstr("");
    BSTR b = bstr(setting("SWMP_LOAD_MANAGER_HTML", def));
    free(def);
    return b;
}

void ProcessPartsupplyDownLoadManagerOpenExt(BSTR ifname) { act(__func__, "s", ifname); }
void ProcessPartsupplyDownLoadManagerRemovedownload(int elemId) { act(__func__, "i", elemId); }
void ProcessPartsupplyDownLoadManagerClearDownloads(void) { act(__func__, ""); }

void ProcessPartsupplyDownLoadManagerDrop(BSTR iService, BSTR iFilePath, VARIANT_BOOL iIsModelView,
                                          double iDropPointX, double iDropPointY, BSTR iConfigName)
{
    act(__func__, "ssbdds", iService, iFilePath, (int)iIsModelView, iDropPointX, iDropPointY, iConfigName);
}

void ProcessPartsupplyMessageNotify(BSTR iMethod, BSTR iData) { act(__func__, "ss", iMethod, iData); }
void ProcessPartsupplyTopbarNotify(void) { act(__func__, ""); }
void ProcessMakeTopbarNotify(void) { act(__func__, ""); }
void SWPartSupplyEventsHandle_RegisterPartSupplyReady(void) { act(__func__, ""); }

/* The "filePath" of the JSON it is given, else SWMP_PDM_FILE_PATH. */
BSTR SWPartSupplyEventsHandle_getPDMFilePath(BSTR downloadUrl)
{
    char *json = utf8(downloadUrl), *path = json_string(json, "filePath");
    free(json);
    return path ? bstr_free(path) : bstr(setting("SWMP_PDM_FILE_PATH", ""));
}

/* ---- platform and browser ---- */

BSTR GetPlatformCurrentLanguage(void) { return bstr(setting("SWMP_LANGUAGE", "en")); }
BSTR GetInstallerFolder(void) { return bstr(setting("SWMP_INSTALLER_FOLDER", "/tmp/partsupply/installer")); }
BOOL IsSWCEFBrowser(void) { return setting_on("SWMP_IS_CEF_BROWSER", 1); }

/* Cookies the settings hold for the address's host, as "a=1; b=2". */
BSTR GetCEFBRowserCookies(BSTR iUrl)
{
    char *url = utf8(iUrl), *out;
    size_t size;
    FILE *m = open_memstream(&out, &size);
    each_cookie(url, join_cookie, m);
    fclose(m);
    free(url);
    return bstr_free(out);
}

struct cas_pick { const char *tenantKey; char *exact, *any; };

static void pick_cas(const char *pair, void *ctx)
{
    struct cas_pick *c = ctx;
    size_t nl = strcspn(pair, "=");
    if (c->exact == NULL && *c->tenantKey && strlen(c->tenantKey) == nl && strncasecmp(pair, c->tenantKey, nl) == 0)
        c->exact = strdup(pair);
    if (c->any == NULL && strncmp(pair, "CASTGC", 6) == 0)
        c->any = strdup(pair);
}

/* "name=value" of the CAS cookie set for the passport's host: CASTGC_<tenant> first, else any
 * CASTGC...; "" when there is none. */
BSTR SW3DEAddinManager_SW3DEGetPassportCASCookieFromCefBrowser(BSTR iPassportUrl, BSTR iTenant)
{
    char *url = utf8(iPassportUrl), *tenant = utf8(iTenant), *key = NULL;
    if (*tenant == 0 || asprintf(&key, "CASTGC_%s", tenant) < 0)
        key = NULL;
    struct cas_pick c = { key ? key : "", NULL, NULL };
    each_cookie(url, pick_cas, &c);
    BSTR b = bstr(c.exact ? c.exact : c.any ? c.any : "");
    free(c.exact);
    free(c.any);
    free(key);
    free(tenant);
    free(url);
    return b;
}

void SW3DETaskPaneManager_SyncSWCEFCasCookie(void) { act(__func__, ""); }

void SWHttpService_Printf(BSTR iMessage) { act(__func__, "s", iMessage); }
void SWHttpService_EvalJavaScript(BSTR iEvalStr) { act(__func__, "s", iEvalStr); }
void SWHttpService_GoToHomeUrl(void) { act(__func__, ""); }
void SWHttpService_Navigate(BSTR iUrl, int iDelayMilSec) { act(__func__, "si", iUrl, iDelayMilSec); }
void SWHttpService_NavigateExternal(BSTR iUrl, int iDelayMilSec) { act(__func__, "si", iUrl, iDelayMilSec); }
void SWHttpService_ProcessLogout(void) { act(__func__, ""); }
void SWHttpService_SetPassportDelegatedAuthentication(VARIANT_BOOL iIsDelegatedAuthentication) { act(__func__, "b", (int)iIsDelegatedAuthentication); }
void SWHttpService_SetPartSupplyApiReady(VARIANT_BOOL iReady) { act(__func__, "b", (int)iReady); }
void SWHttpService_SetPartSupplyLoaded(VARIANT_BOOL iLoaded) { act(__func__, "b", (int)iLoaded); }
BSTR SWHttpService_GetCASTGCClusterKey(void) { return bstr(setting("SWMP_CAS_CLUSTER_KEY", "CASTGC")); }

/* ---- panel resources ---- */

BSTR SW3DCompassPanelResourceManager_GetPlatformHomeURL(void) { return bstr(setting("SWMP_PLATFORM_HOME_URL", "http://127.0.0.1:8080/")); }
BSTR SW3DCompassPanelResourceManager_GetProductionPassportURL(void) { return bstr(setting("SWMP_PRODUCTION_PASSPORT_URL", "http://127.0.0.1:8080/iam")); }
BSTR SW3DCompassPanelResourceManager_GetPartSupplyAppID(void) { return bstr(setting("SWMP_PARTSUPPLY_APP_ID", "X3DPSLY_AP")); }

BSTR SW3DCompassPanelResourceManager_GetSWLoginHtml(void)
{
    char *def;
    if (asprintf(&def, "%s/login.html", html_folder()) < 0)
        return bstr("");
    BSTR b = bstr(setting("SWMP_LOGIN_HTML", def));
    free(def);
    return b;
}

BSTR SW3DCompassPanelResourceManager_GetMarketplaceWelcomeJSON(BSTR iLang)
{
    char *lang = utf8(iLang), *name;
    const char *json = NULL;
    if (asprintf(&name, "SWMP_WELCOME_JSON_%s", lang) >= 0) {
        json = getenv(name);
        free(name);
    }
    free(lang);
    return bstr(json ? json : setting("SWMP_WELCOME_JSON", "{}"));
}

BSTR SW3DCompassPanelResourceManager_GetSWLanguageMapping(VARIANT_BOOL iSWLang)
{
    const char *platform = setting("SWMP_LANGUAGE_MAPPING", "{}");
    return bstr(iSWLang ? setting("SWMP_SW_LANGUAGE_MAPPING", platform) : platform);
}

void SW3DCompassPanelResourceManager_SWLogin(void) { act(__func__, ""); }
BOOL SW3DCompassPanelResourceManager_UseSWLogin(void *iSWApp) { return setting_on("SWMP_USE_NATIVE_LOGIN", 0); }
BOOL SW3DCompassPanelResourceManager_HasRegistryURL(void) { return setting_on("SWMP_HAS_REGISTRY_URL", 0); }
BOOL SW3DCompassPanelResourceManager_HasSWlibcefVersionChanged(void) { return setting_on("SWMP_LIBCEF_VERSION_CHANGED", 0); }
BOOL SW3DCompassPanelResourceManager_IsPreviewWidgetMode(void) { return setting_on("SWMP_PREVIEW_WIDGET_MODE", 0); }

/* True for an address containing SWMP_PASSPORT_LOGIN_ALONE (never when that is empty). */
BOOL SW3DCompassPanelResourceManager_IsPassportLoginAlone(BSTR iUrl)
{
    const char *tag = setting("SWMP_PASSPORT_LOGIN_ALONE", "");
    char *url = utf8(iUrl);
    BOOL r = *tag && strstr(url, tag) != NULL;
    free(url);
    return r;
}

void SW3DCompassPanelResourceManager_UpdatePlatformUrlRedirect(BSTR iOldUrl, BSTR iNewUrl) { act(__func__, "ss", iOldUrl, iNewUrl); }

BSTR SW3DCompassPanelResourceManager_RemovePlatformURLAddinMode(BSTR iParams)
{
    char *url = utf8(iParams);
    BSTR b = bstr_free(strip_params(url, setting("SWMP_ADDIN_MODE_PARAM", "addinmode")));
    free(url);
    return b;
}

/* ---- panel pages ---- */

BSTR SW3DCompassPanelBrowserEventHandle_GetPartSupplyPageParameters(void) { return bstr(setting("SWMP_PARTSUPPLY_PAGE_PARAMS", "")); }
BSTR SW3DCompassPanelBrowserEventHandle_GetPartSupplyPageParametersInPreviewMode(void) { return bstr(setting("SWMP_PARTSUPPLY_PREVIEW_PAGE_PARAMS", "")); }
BSTR SW3DCompassPanelBrowserEventHandle_GetMakePageParameters(void) { return bstr(setting("SWMP_MAKE_PAGE_PARAMS", "")); }

/* The address without the query entries the make page parameters name. */
BSTR SW3DCompassPanelBrowserEventHandle_ClearMakePageParameters(BSTR iParams)
{
    const char *params = setting("SWMP_MAKE_PAGE_PARAMS", ""), *q = strchr(params, '?');
    char *url = utf8(iParams);
    BSTR b = bstr_free(strip_params(url, q ? q + 1 : params));
    free(url);
    return b;
}

void SW3DCompassPanelBrowserEventHandle_ShowPlatformWelcomePage(BSTR iUrl) { act(__func__, "s", iUrl); }

/* Shows the marketplace welcome page for an address containing SWMP_MARKETPLACE_WELCOME_URL. */
BOOL SW3DCompassPanelBrowserEventHandle_ShowMarketplaceWelcomePage(BSTR iUrl)
{
    const char *tag = setting("SWMP_MARKETPLACE_WELCOME_URL", "");
    char *url = utf8(iUrl);
    BOOL shown = *tag && strstr(url, tag) != NULL;
    free(url);
    if (shown)
        act(__func__, "s", iUrl);
    return shown;
}

void SW3DCompassPanelTaskPaneManager_AttachDropHandles(void) { act(__func__, ""); }
void SW3DCompassPanelTaskPaneManager_WelcomePageNotify(BSTR iParams) { act(__func__, "s", iParams); }
void SW3DCompassPanelTaskPaneManager_DoVersionUpdate(BSTR iParams) { act(__func__, "s", iParams); }
