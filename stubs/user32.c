/*
 * A stand-in for Windows' user32.dll on Mono/X11: the few window functions the program's
 * [DllImport("user32.dll")] declarations use, done on this host's windows through Mono's own
 * Win32 layer, the internal static class System.Windows.Forms.XplatUI, reached with Mono's
 * embedding API from inside the mono process (whose executable exports those symbols, so this
 * library does not link libmono). Messages go through XplatUI's queue and window procedures,
 * showing and stacking through its X11 driver. What X11 has no counterpart for (a window's
 * system menu, a list view's native header window) is answered with "none": 0 or NULL.
 */
#include <stdint.h>
#include <mono/metadata/image.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

typedef struct { int left, top, right, bottom; } RECT;

#define SW_HIDE            0
#define SW_SHOWMINNOACTIVE 7
#define SW_SHOWNA          8
#define SW_SHOWNOACTIVATE  4
#define SWP_NOSIZE     0x0001
#define SWP_NOMOVE     0x0002
#define SWP_NOZORDER   0x0004
#define SWP_NOACTIVATE 0x0010
#define SWP_SHOWWINDOW 0x0040
#define SWP_HIDEWINDOW 0x0080
#define HWND_TOP        0
#define HWND_BOTTOM     1
#define HWND_TOPMOST   -1
#define HWND_NOTOPMOST -2

/* Calls the static XplatUI method name/argc with args; returns its boxed result, NULL on an exception. */
static MonoObject *xplatui(const char *name, int argc, void **args)
{
	static MonoClass *klass;
	MonoObject *exc = NULL, *ret;

	if (!klass)
		klass = mono_class_from_name(mono_image_loaded("System.Windows.Forms"), "System.Windows.Forms", "XplatUI");
	ret = mono_runtime_invoke(mono_class_get_method_from_name(klass, name, argc), NULL, args, &exc);
	return exc ? NULL : ret;
}

static int xplatui_bool(const char *name, int argc, void **args)
{
	MonoObject *ret = xplatui(name, argc, args);
	return ret ? *(MonoBoolean *)mono_object_unbox(ret) : 0;
}

/* The int form and the ref RECT form share this entry; a RECT is only passed for the header
 * window (HDM_GETITEMRECT), which Mono's ListView does not have, so lParam is taken as an int. */
intptr_t SendMessage(intptr_t hWnd, int msg, int wParam, intptr_t lParam)
{
	intptr_t w = wParam, l = (int)lParam;
	void *args[] = { &hWnd, &msg, &w, &l };
	MonoObject *ret;

	if (!hWnd)
		return 0;
	ret = xplatui("SendMessage", 4, args);
	return ret ? *(intptr_t *)mono_object_unbox(ret) : 0;
}

intptr_t PostMessage(intptr_t hWnd, int msg, int wParam, int lParam)
{
	intptr_t w = wParam, l = lParam;
	void *args[] = { &hWnd, &msg, &w, &l };

	return xplatui_bool("PostMessage", 4, args);
}

intptr_t GetSystemMenu(intptr_t hWnd, int bRevert)
{
	return 0;
}

int AppendMenu(intptr_t hMenu, int uFlags, int uIDNewItem, const char *lpNewItem)
{
	return 0;
}

int GetClientRect(intptr_t hWnd, RECT *lpRect)
{
	int x, y, width, height, client_width = 0, client_height = 0;
	MonoBoolean toplevel = 0;
	void *args[] = { &hWnd, &toplevel, &x, &y, &width, &height, &client_width, &client_height };

	if (!hWnd)
		return 0;
	xplatui("GetWindowPos", 8, args);
	lpRect->left = lpRect->top = 0;
	lpRect->right = client_width;
	lpRect->bottom = client_height;
	return 1;
}

/* Returns whether the window was visible before, as Windows does. */
int ShowWindow(intptr_t hWnd, int nCmdShow)
{
	MonoBoolean visible = nCmdShow != SW_HIDE;
	MonoBoolean activate = visible && nCmdShow != SW_SHOWNA && nCmdShow != SW_SHOWNOACTIVATE && nCmdShow != SW_SHOWMINNOACTIVE;
	void *args[] = { &hWnd, &visible, &activate };
	int was = xplatui_bool("IsVisible", 1, args);

	xplatui("SetVisible", 3, args);
	return was;
}

int SetWindowPos(intptr_t hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, unsigned uFlags)
{
	intptr_t after = hWndInsertAfter, none = 0;
	MonoBoolean yes = 1, no = 0, activate = !(uFlags & SWP_NOACTIVATE);
	int x, y, width, height, client_width, client_height;

	if (!(uFlags & SWP_NOMOVE) || !(uFlags & SWP_NOSIZE)) {
		void *get[] = { &hWnd, &no, &x, &y, &width, &height, &client_width, &client_height };
		void *set[] = { &hWnd, &x, &y, &width, &height };
		xplatui("GetWindowPos", 8, get);
		if (!(uFlags & SWP_NOMOVE))
			x = X, y = Y;
		if (!(uFlags & SWP_NOSIZE))
			width = cx, height = cy;
		xplatui("SetWindowPos", 5, set);
	}
	if (!(uFlags & SWP_NOZORDER)) {
		void *topmost[] = { &hWnd, after == HWND_TOPMOST ? &yes : &no };
		void *top[] = { &hWnd, &none, &yes, &no };
		void *bottom[] = { &hWnd, &none, &no, &yes };
		void *below[] = { &hWnd, &after, &no, &no };
		if (after == HWND_TOPMOST || after == HWND_NOTOPMOST)
			xplatui("SetTopmost", 2, topmost);
		xplatui("SetZOrder", 4, after == HWND_BOTTOM ? bottom : after <= HWND_TOP ? top : below);
	}
	if (uFlags & (SWP_SHOWWINDOW | SWP_HIDEWINDOW)) {
		void *show[] = { &hWnd, uFlags & SWP_SHOWWINDOW ? &yes : &no, &activate };
		xplatui("SetVisible", 3, show);
	}
	return 1;
}
