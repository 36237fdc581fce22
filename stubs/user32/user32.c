/*
 * Stand-in for the Windows user32.dll, built as libuser32.so for Mono: only the functions that
 * MSG Alert calls, in the argument types of its DllImports, doing the work on the X display
 * through Xlib and the MIT-SCREEN-SAVER extension. A window handle is an X window id; a handle
 * inside a top-level window stands for that top-level window.
 *
 *   gcc -shared -fPIC -o libuser32.so user32.c -lX11 -lXss
 */
#include <stdint.h>
#include <string.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include <X11/extensions/scrnsaver.h>

#define WM_CLOSE 0x10
#define SPI_GETSCREENSAVERRUNNING 0x72

typedef int (*EnumCallBack)(int hwnd, intptr_t lParam);

static Display *display;
static XErrorHandler previous_handler;

/* X errors on this display (a window that went away) are ignored; others go to the old handler. */
static int ignore_error(Display *d, XErrorEvent *e)
{
    if (d != display && previous_handler != NULL)
        return previous_handler(d, e);
    return 0;
}

static Display *open_display(void)
{
    if (display == NULL)
    {
        display = XOpenDisplay(NULL);
        previous_handler = XSetErrorHandler(ignore_error);
    }
    return display;
}

/* The child of the root window that holds w. */
static Window top_level(Window w)
{
    Window root, parent, *children;
    unsigned int count;
    while (XQueryTree(open_display(), w, &root, &parent, &children, &count))
    {
        if (children != NULL)
            XFree(children);
        if (parent == root || parent == 0)
            return w;
        w = parent;
    }
    return w;
}

int EnumWindows(EnumCallBack callback, intptr_t lParam)
{
    Window root, parent, *children;
    unsigned int count, i;
    if (open_display() == NULL ||
        !XQueryTree(display, DefaultRootWindow(display), &root, &parent, &children, &count))
        return 0;
    for (i = 0; i < count; i++)
    {
        if (!callback((int)children[i], lParam))
            break;
    }
    if (children != NULL)
        XFree(children);
    return 1;
}

static void copy_text(char *text, int max, const char *value, int length)
{
    if (max <= 0)
        return;
    if (length > max - 1)
        length = max - 1;
    memcpy(text, value, length);
    text[length] = '\0';
}

void GetWindowText(int hwnd, char *text, int max)
{
    Atom type;
    int format;
    unsigned long count, after;
    unsigned char *value = NULL;
    char *name = NULL;
    Window w;
    copy_text(text, max, "", 0);
    if (open_display() == NULL)
        return;
    w = top_level(hwnd);
    if (XGetWindowProperty(display, w, XInternAtom(display, "_NET_WM_NAME", False), 0, 1024, False,
                           AnyPropertyType, &type, &format, &count, &after, &value) == Success &&
        value != NULL && count > 0)
        copy_text(text, max, (char *)value, (int)count);
    else if (XFetchName(display, w, &name) && name != NULL)
        copy_text(text, max, name, (int)strlen(name));
    if (value != NULL)
        XFree(value);
    if (name != NULL)
        XFree(name);
}

void GetClassName(int hwnd, char *text, int max)
{
    XClassHint hint = {NULL, NULL};
    copy_text(text, max, "", 0);
    if (open_display() == NULL || !XGetClassHint(display, top_level(hwnd), &hint))
        return;
    if (hint.res_class != NULL)
        copy_text(text, max, hint.res_class, (int)strlen(hint.res_class));
    XFree(hint.res_name);
    XFree(hint.res_class);
}

/* WM_CLOSE asks the window to close as a window manager does: WM_DELETE_WINDOW. */
intptr_t PostMessage(intptr_t hwnd, int msg, int wParam, int lParam)
{
    XEvent event;
    if (msg != WM_CLOSE || open_display() == NULL)
        return 0;
    memset(&event, 0, sizeof(event));
    event.xclient.type = ClientMessage;
    event.xclient.window = top_level(hwnd);
    event.xclient.message_type = XInternAtom(display, "WM_PROTOCOLS", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = XInternAtom(display, "WM_DELETE_WINDOW", False);
    event.xclient.data.l[1] = CurrentTime;
    XSendEvent(display, event.xclient.window, False, NoEventMask, &event);
    XFlush(display);
    return 1;
}

intptr_t GetForegroundWindow(void)
{
    Window focus;
    int revert;
    if (open_display() == NULL)
        return 0;
    XGetInputFocus(display, &focus, &revert);
    if (focus == None || focus == PointerRoot || focus == DefaultRootWindow(display))
        return 0;
    return top_level(focus);
}

/* The X server gives each client a block of ids: the bits above the block name the client. */
intptr_t GetWindowThreadProcessId(intptr_t hwnd, intptr_t processId)
{
    return hwnd & ~0x1FFFFF;
}

/* X has no such restriction on taking the focus. */
intptr_t AttachThreadInput(intptr_t idAttach, intptr_t idAttachTo, int fAttach)
{
    return 1;
}

int SetForegroundWindow(intptr_t hwnd)
{
    Window w;
    if (open_display() == NULL)
        return 0;
    w = top_level(hwnd);
    XRaiseWindow(display, w);
    XSetInputFocus(display, w, RevertToParent, CurrentTime);
    XSync(display, False);
    return 1;
}

int IsIconic(intptr_t hwnd)
{
    Atom type;
    int format, iconic = 0;
    unsigned long count, after;
    unsigned char *value = NULL;
    Atom wm_state;
    if (open_display() == NULL)
        return 0;
    wm_state = XInternAtom(display, "WM_STATE", False);
    if (XGetWindowProperty(display, top_level(hwnd), wm_state, 0, 2, False, wm_state, &type, &format,
                           &count, &after, &value) == Success && value != NULL && count > 0)
        iconic = ((long *)value)[0] == IconicState;
    if (value != NULL)
        XFree(value);
    return iconic;
}

int ShowWindowAsync(intptr_t hwnd, int nCmdShow)
{
    if (open_display() == NULL)
        return 0;
    XMapRaised(display, top_level(hwnd));
    XFlush(display);
    return 1;
}

int SystemParametersInfo(int action, int param, int *value, int winIni)
{
    XScreenSaverInfo info;
    int event, error;
    if (action != SPI_GETSCREENSAVERRUNNING || open_display() == NULL ||
        !XScreenSaverQueryExtension(display, &event, &error) ||
        !XScreenSaverQueryInfo(display, DefaultRootWindow(display), &info))
        return 0;
    *value = info.state == ScreenSaverOn;
    return 1;
}
