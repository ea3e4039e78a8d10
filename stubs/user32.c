/* Stand-in for Windows' User32.Dll: carries out the four calls that Win32Api in
 * src/program.cs declares on the X server that DISPLAY names. A handle is an X Window.
 * Mono loads it as libUser32.Dll.so from beside app.exe. */
#include <X11/Xlib.h>
#include <X11/Xatom.h>

static Display *display(void) {
    static Display *d;
    if (!d) {
        d = XOpenDisplay(NULL);
    }
    return d;
}

/* The topmost viewable child of the root window; XQueryTree lists children bottom to top. */
Window GetForegroundWindow(void) {
    Display *d = display();
    Window root, parent, *children, found = 0;
    unsigned int n, i;
    XWindowAttributes attributes;
    if (!d || !XQueryTree(d, DefaultRootWindow(d), &root, &parent, &children, &n)) {
        return 0;
    }
    for (i = n; i > 0 && !found; --i) {
        if (XGetWindowAttributes(d, children[i - 1], &attributes) && attributes.map_state == IsViewable) {
            found = children[i - 1];
        }
    }
    if (children) {
        XFree(children);
    }
    return found;
}

int ShowWindow(Window hwnd, int nCmdShow) {
    Display *d = display();
    (void)nCmdShow;
    XMapWindow(d, hwnd);
    XSync(d, False);
    return 1;
}

void MoveWindow(Window hwnd, int x, int y, int nWidth, int nHeight, int bRepaint) {
    Display *d = display();
    (void)bRepaint;
    XMoveResizeWindow(d, hwnd, x, y, nWidth, nHeight);
    XSync(d, False);
}

int SetWindowPos(Window hwnd, Window hwndInsertAfter, int x, int y, int cx, int cy, int uFlags) {
    (void)uFlags;
    if (hwndInsertAfter == (Window)-1) {
        Display *d = display();
        Atom above = XInternAtom(d, "_NET_WM_STATE_ABOVE", False);
        XChangeProperty(d, hwnd, XInternAtom(d, "_NET_WM_STATE", False), XA_ATOM, 32,
                        PropModeReplace, (unsigned char *)&above, 1);
        XRaiseWindow(d, hwnd);
    }
    MoveWindow(hwnd, x, y, cx, cy, 1);
    return 1;
}
