/*
 * Shared by the native stand-ins: BSTRs as Mono passes them (UTF-16 text with its byte length in the
 * 4 bytes before it) to and from UTF-8; a returned BSTR is malloc'd in that layout and Mono frees it.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef WCHAR *BSTR;

/* Writes code point c as UTF-8 at p; returns the end. */
static char *put_utf8(char *p, uint32_t c)
{
    if (c < 0x80) {
        *p++ = c;
    } else if (c < 0x800) {
        *p++ = 0xC0 | c >> 6;
        *p++ = 0x80 | (c & 0x3F);
    } else if (c < 0x10000) {
        *p++ = 0xE0 | c >> 12;
        *p++ = 0x80 | (c >> 6 & 0x3F);
        *p++ = 0x80 | (c & 0x3F);
    } else {
        *p++ = 0xF0 | c >> 18;
        *p++ = 0x80 | (c >> 12 & 0x3F);
        *p++ = 0x80 | (c >> 6 & 0x3F);
        *p++ = 0x80 | (c & 0x3F);
    }
    return p;
}

/* UTF-8 copy (malloc'd) of a BSTR; NULL gives "". */
static char *utf8(const WCHAR *s)
{
    uint32_t n = s ? ((const uint32_t *)s)[-1] / 2 : 0;
    char *out = malloc(n * 3 + 1), *p = out;
    for (uint32_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        p = put_utf8(p, c);
    }
    *p = 0;
    return out;
}

/* BSTR of UTF-8 text, malloc'd with its 4-byte byte-length prefix (Mono frees it). */
static BSTR bstr(const char *s)
{
    size_t len = strlen(s), n = 0;
    uint32_t *block = malloc(4 + (len + 1) * 2);
    WCHAR *w = (WCHAR *)(block + 1);
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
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
    w[n] = 0;
    block[0] = n * 2;
    return w;
}
