/*
 * Stand-in for the Windows host: the user32, gdi32 and dwmapi entry points that PlatformTools
 * calls and that Mono has no implementation of on Linux. PlatformTools.dll.config maps these
 * entry points, and only these, to this library.
 */
#include <stdint.h>
#include <string.h>

typedef struct {
    uint32_t cbSize, fMask;
    int32_t nMin, nMax;
    uint32_t nPage;
    int32_t nPos, nTrackPos;
} SCROLLINFO;

#define SIF_RANGE 0x1
#define SIF_PAGE 0x2
#define SIF_POS 0x4
#define SIF_TRACKPOS 0x10
#define MAX_BARS 64

/* The scroll bars this host knows: the values last set for a window's bar. */
static struct { void *hwnd; int bar; SCROLLINFO info; } bars[MAX_BARS];
static int barCount;

static int findBar(void *hwnd, int bar)
{
    for (int i = 0; i < barCount; i++)
        if (bars[i].hwnd == hwnd && bars[i].bar == bar)
            return i;
    return -1;
}

int GetScrollInfo(void *hwnd, int bar, SCROLLINFO *si)
{
    int i = findBar(hwnd, bar);
    if (i < 0 || si == NULL)
        return 0;
    if (si->fMask & SIF_RANGE) { si->nMin = bars[i].info.nMin; si->nMax = bars[i].info.nMax; }
    if (si->fMask & SIF_PAGE) si->nPage = bars[i].info.nPage;
    if (si->fMask & SIF_POS) si->nPos = bars[i].info.nPos;
    if (si->fMask & SIF_TRACKPOS) si->nTrackPos = bars[i].info.nTrackPos;
    return 1;
}

int SetScrollInfo(void *hwnd, int bar, const SCROLLINFO *si, int redraw)
{
    int i = findBar(hwnd, bar);
    (void)redraw;
    if (i < 0) {
        if (barCount == MAX_BARS)
            return 0;
        i = barCount++;
        memset(&bars[i], 0, sizeof(bars[i]));
        bars[i].hwnd = hwnd;
        bars[i].bar = bar;
    }
    if (si->fMask & SIF_RANGE) { bars[i].info.nMin = si->nMin; bars[i].info.nMax = si->nMax; }
    if (si->fMask & SIF_PAGE) bars[i].info.nPage = si->nPage;
    if (si->fMask & SIF_POS) bars[i].info.nPos = si->nPos;
    if (si->fMask & SIF_TRACKPOS) bars[i].info.nTrackPos = si->nTrackPos;
    return bars[i].info.nPos;
}

/* There is no system menu on this host: the window stands for its menu, and items are accepted. */
void *GetSystemMenu(void *hwnd, int revert)
{
    (void)revert;
    return hwnd;
}

int AppendMenu(void *menu, int flags, int id, const uint16_t *text)
{
    (void)flags; (void)id; (void)text;
    return menu != NULL;
}

int ReleaseCapture(void)
{
    return 1;
}

/* No desktop composition on this host. */
int DwmIsCompositionEnabled(int *enabled)
{
    *enabled = 0;
    return 0;
}

/*
 * Under Mono an HDC from Graphics.GetHdc is the libgdiplus graphics object, which refuses to draw
 * while its DC is out: the DC is handed back for the fill and taken again (the same pointer).
 */
int GdipCreateSolidFill(uint32_t argb, void **brush);
int GdipFillRectangleI(void *graphics, void *brush, int x, int y, int width, int height);
int GdipDeleteBrush(void *brush);
int GdipReleaseDC(void *graphics, void *hdc);
int GdipGetDC(void *graphics, void **hdc);

uint32_t SetPixel(void *hdc, int x, int y, uint32_t colorRef)
{
    void *brush = NULL;
    uint32_t argb = 0xFF000000u | ((colorRef & 0xFF) << 16) | (colorRef & 0xFF00) | ((colorRef >> 16) & 0xFF);
    if (GdipCreateSolidFill(argb, &brush) != 0)
        return (uint32_t)-1;
    void *again = NULL;
    GdipReleaseDC(hdc, hdc);
    int status = GdipFillRectangleI(hdc, brush, x, y, 1, 1);
    GdipGetDC(hdc, &again);
    GdipDeleteBrush(brush);
    return status == 0 ? colorRef : (uint32_t)-1;
}
