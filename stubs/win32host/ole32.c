/*
 * Stand-in for the Windows shell's taskbar: ole32's CoCreateInstance, answering only the
 * TaskbarList class, whose ITaskbarList3 calls are accepted and show nothing, as this host has no
 * taskbar. Mono's mscorlib asks for "ole32.dll" and finds this library as libole32.so on the
 * library path.
 */
#include <stdint.h>
#include <string.h>

#define S_OK 0
#define E_NOINTERFACE ((int32_t)0x80004002)
#define E_POINTER ((int32_t)0x80004003)
#define REGDB_E_CLASSNOTREG ((int32_t)0x80040154)

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

static const GUID CLSID_TaskbarList = { 0x56FDF344, 0xFD6D, 0x11d0, { 0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90 } };
static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46 } };
static const GUID IID_ITaskbarList3 = { 0xea1afb91, 0x9e28, 0x4b86, { 0x90, 0xe9, 0x9e, 0x9f, 0x8a, 0x5e, 0xef, 0xaf } };

typedef struct { const void *const *vtbl; } Taskbar;

static uint32_t refs;

static uint32_t AddRef(Taskbar *self)
{
    (void)self;
    return ++refs;
}

static uint32_t Release(Taskbar *self)
{
    (void)self;
    return --refs;
}

static int32_t QueryInterface(Taskbar *self, const GUID *riid, void **ppv)
{
    if (ppv == NULL)
        return E_POINTER;
    *ppv = NULL;
    if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) != 0 && memcmp(riid, &IID_ITaskbarList3, sizeof(GUID)) != 0)
        return E_NOINTERFACE;
    *ppv = self;
    AddRef(self);
    return S_OK;
}

/* Each ITaskbarList3 call: the caller's arguments are left unread. */
static int32_t Accept(Taskbar *self)
{
    (void)self;
    return S_OK;
}

/* IUnknown, then HrInit, AddTab, DeleteTab, ActivateTab, SetActiveAlt, MarkFullscreenWindow,
 * SetProgressValue and SetProgressState, in VistaTaskbar.ITaskbarList3's order. */
static const void *const taskbarVtbl[] = {
    (const void *)QueryInterface, (const void *)AddRef, (const void *)Release,
    (const void *)Accept, (const void *)Accept, (const void *)Accept, (const void *)Accept,
    (const void *)Accept, (const void *)Accept, (const void *)Accept, (const void *)Accept,
};

static Taskbar taskbar = { taskbarVtbl };

int32_t CoCreateInstance(const GUID *rclsid, void *outer, uint32_t context, const GUID *riid, void **ppv)
{
    (void)outer; (void)context;
    if (ppv == NULL)
        return E_POINTER;
    *ppv = NULL;
    if (memcmp(rclsid, &CLSID_TaskbarList, sizeof(GUID)) != 0)
        return REGDB_E_CLASSNOTREG;
    return QueryInterface(&taskbar, riid, ppv);
}
