/*
 * Stand-in for the Windows display functions of user32 and gdi32 that the snap-in calls
 * (CollapsiblePanelHeader asks the desktop's DPI). There is no desktop device here: the
 * desktop window is the handle 1, its device context is the same handle, and it reports
 * the standard 96 DPI.
 */

#define LOGPIXELSY 90

void *GetDesktopWindow(void) { return (void *)1; }

void *GetWindowDC(void *hwnd) { return hwnd; }

int ReleaseDC(void *hwnd, void *hdc) { (void)hwnd; return hdc != 0; }

int GetDeviceCaps(void *hdc, int index)
{
    if (hdc == 0) return 0;
    if (index == LOGPIXELSY) return 96;
    return 0;
}
