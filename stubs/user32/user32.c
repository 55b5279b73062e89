/* A plain stand-in for Windows' user32.dll over X11, so that MHook runs off Windows: only the
   five functions that MHook calls. Mono loads it as libuser32.so beside MHook.exe. Button presses
   and releases anywhere on the display reach the hook procedure through the X RECORD extension;
   the foreground window is the X input focus, and its class name the class of its WM_CLASS. */
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/Xproto.h>
#include <X11/extensions/record.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define HC_ACTION 0
#define WM_LBUTTONDOWN 0x201
#define WM_RBUTTONDOWN 0x204
#define WM_MBUTTONDOWN 0x207

typedef struct { int32_t x, y; uint32_t mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int nCode, uintptr_t wParam, MSLLHOOKSTRUCT *lParam);

static HOOKPROC hook;
static XRecordContext context;

/* One connection for the context and the window queries, which the hook procedure makes. */
static Display *display(void)
{
    static Display *opened;
    if (!opened)
        opened = XOpenDisplay(NULL);
    return opened;
}

/* X buttons 1, 2 and 3 are the left, middle and right; each WM_…BUTTONUP is its DOWN plus one. */
static void on_record(XPointer closure, XRecordInterceptData *data)
{
    static const int down[] = { 0, WM_LBUTTONDOWN, WM_MBUTTONDOWN, WM_RBUTTONDOWN };
    xEvent *event = (xEvent *)data->data;
    if (data->category == XRecordFromServer && hook && event->u.u.detail >= 1 && event->u.u.detail <= 3) {
        MSLLHOOKSTRUCT info = { event->u.keyButtonPointer.rootX, event->u.keyButtonPointer.rootY };
        hook(HC_ACTION, down[event->u.u.detail] + (event->u.u.type == ButtonRelease), &info);
    }
    XRecordFreeData(data);
}

/* Recording blocks, so it has a thread and a connection of its own. */
static void *record(void *unused)
{
    XRecordEnableContext(XOpenDisplay(NULL), context, on_record, NULL);
    return NULL;
}

void *SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hMod, unsigned int dwThreadId)
{
    XRecordClientSpec clients = XRecordAllClients;
    XRecordRange *range = XRecordAllocRange();
    pthread_t thread;
    range->device_events.first = ButtonPress;
    range->device_events.last = ButtonRelease;
    hook = lpfn;
    context = XRecordCreateContext(display(), 0, &clients, 1, &range, 1);
    XFree(range);
    XSync(display(), False);
    pthread_create(&thread, NULL, record, NULL);
    return (void *)(uintptr_t)context;
}

intptr_t CallNextHookEx(void *hhk, int nCode, uintptr_t wParam, void *lParam)
{
    return 0;
}

int UnhookWindowsHookEx(void *hhk)
{
    hook = NULL;
    return 1;
}

void *GetForegroundWindow(void)
{
    Window focus;
    int revert;
    XGetInputFocus(display(), &focus, &revert);
    return (void *)focus;
}

/* None and PointerRoot are no windows, and the root has no WM_CLASS: each gives 0. */
int GetClassName(void *hWnd, char *lpClassName, int nMaxCount)
{
    XClassHint hint;
    if ((Window)hWnd <= PointerRoot || !XGetClassHint(display(), (Window)hWnd, &hint))
        return 0;
    snprintf(lpClassName, nMaxCount, "%s", hint.res_class);
    XFree(hint.res_name);
    XFree(hint.res_class);
    return strlen(lpClassName);
}
