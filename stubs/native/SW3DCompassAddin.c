/*
 * Stand-in for the host's native helper library SW3DCompassAddin.dll, from which the part-supply
 * add-in imports one query through DllImport. Built by stubs/native/Native.csproj into
 * out/lib/libSW3DCompassAddin.so; Mono finds it on LD_LIBRARY_PATH.
 *
 * Marshalling under Mono: a BSTR argument points at UTF-16 text with its byte length in the 4 bytes
 * before it; the returned BSTR is malloc'd in that layout and freed by Mono.
 *
 * Settings (environment variables) and defaults:
 *   SW3DC_PREVIEW_WIDGET_URL   base of the platform's preview widget address   http://127.0.0.1:8080/widget
 *                              (..._GetPlatformPreviewWidgetURL(appId) answers "<base>/<appId>")
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef WCHAR *BSTR;

BSTR SW3DCompassPanelBrowserEventHandle_GetPlatformPreviewWidgetURL(BSTR iAppID)
{
    const char *base = getenv("SW3DC_PREVIEW_WIDGET_URL");
    if (base == NULL)
        base = "http://127.0.0.1:8080/widget";
    /* UTF-16 result: the base (taken as UTF-8), "/", then the app id's UTF-16 text as given. */
    size_t bl = strlen(base), al = iAppID ? ((const uint32_t *)iAppID)[-1] / 2 : 0, n = 0;
    uint32_t *block = malloc(4 + (bl + 2 + al) * 2);
    WCHAR *w = (WCHAR *)(block + 1);
    for (const unsigned char *p = (const unsigned char *)base; *p;) {
        uint32_t c = *p++;
        if (c >= 0xF0 && p[0] && p[1] && p[2]) {
            c = (c & 7) << 18 | (p[0] & 0x3F) << 12 | (p[1] & 0x3F) << 6 | (p[2] & 0x3F);
            p += 3;
        } else if (c >= 0xE0 && p[0] && p[1]) {
            c = (c & 0xF) << 12 | (p[0] & 0x3F) << 6 | (p[1] & 0x3F);
            p += 2;
        } else if (c >= 0xC0 && p[0]) {
            c = (c & 0x1F) << 6 | (p[0] & 0x3F);
            p += 1;
        }
        if (c >= 0x10000) {
            c -= 0x10000;
            w[n++] = 0xD800 | c >> 10;
            w[n++] = 0xDC00 | (c & 0x3FF);
        } else {
            w[n++] = c;
        }
    }
    w[n++] = '/';
    if (al > 0)
        memcpy(w + n, iAppID, al * 2);
    n += al;
    w[n] = 0;
    block[0] = n * 2;
    return w;
}
