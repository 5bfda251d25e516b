/*
 * Stand-in for the two calls of the Windows COM runtime (ole32.dll) that Mono makes when a program
 * creates a COM object by CLSID (Type.GetTypeFromCLSID + Activator.CreateInstance). Built into
 * libole32.so; Mono finds it on LD_LIBRARY_PATH.
 *  - CoRegisterClassObject keeps an AddRef'd IUnknown for a CLSID (a stand-in launcher registers its
 *    managed COM server this way, through Marshal.GetIUnknownForObject).
 *  - CoCreateInstance answers QueryInterface on the object registered for the CLSID.
 */
#include <stdint.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct IUnknown IUnknown;
typedef struct {
    HRESULT (*QueryInterface)(IUnknown *self, const GUID *iid, void **out);
    uint32_t (*AddRef)(IUnknown *self);
    uint32_t (*Release)(IUnknown *self);
} IUnknownVtbl;
struct IUnknown { const IUnknownVtbl *vtbl; };

#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define E_POINTER ((HRESULT)0x80004003)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define MAX_CLASSES 16

static struct { GUID clsid; IUnknown *object; } classes[MAX_CLASSES];
static int class_count;

HRESULT CoRegisterClassObject(const GUID *clsid, IUnknown *object, uint32_t context, uint32_t flags, uint32_t *cookie)
{
    if (!clsid || !object) return E_POINTER;
    if (class_count == MAX_CLASSES) return E_OUTOFMEMORY;
    object->vtbl->AddRef(object);
    classes[class_count].clsid = *clsid;
    classes[class_count].object = object;
    if (cookie) *cookie = (uint32_t)++class_count;
    else ++class_count;
    return 0;
}

HRESULT CoCreateInstance(const GUID *clsid, IUnknown *outer, uint32_t context, const GUID *iid, void **out)
{
    if (!out) return E_POINTER;
    *out = 0;
    for (int i = 0; i < class_count; i++)
        if (memcmp(&classes[i].clsid, clsid, sizeof(GUID)) == 0)
            return classes[i].object->vtbl->QueryInterface(classes[i].object, iid, out);
    return REGDB_E_CLASSNOTREG;
}
