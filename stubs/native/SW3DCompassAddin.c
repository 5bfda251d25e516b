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
#include <stdio.h>
#include "bstr.h"

BSTR SW3DCompassPanelBrowserEventHandle_GetPlatformPreviewWidgetURL(BSTR iAppID)
{
    const char *base = getenv("SW3DC_PREVIEW_WIDGET_URL");
    if (base == NULL)
        base = "http://127.0.0.1:8080/widget";
    char *id = utf8(iAppID);
    size_t size = strlen(base) + strlen(id) + 2;
    char *url = malloc(size);
    snprintf(url, size, "%s/%s", base, id);
    BSTR result = bstr(url);
    free(url);
    free(id);
    return result;
}
