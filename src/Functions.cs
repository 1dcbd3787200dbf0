/*
 * Declares the user32 calls and types that the plug-in's dispatcher window needs, plus the shared
 * log level and a sleep helper. A WNDCLASSW carries a function pointer made from a WNDPROC
 * delegate and a pointer to the class name. RegisterClassW turns that into an atom, which
 * CreateWindowExW and UnregisterClassW then take in place of a name. Handles travel as pointers to
 * empty structs, so a window handle and a module handle can't be swapped.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SpecialResults
{
    // Opaque user32 handles.
    internal struct HWND__
    {
    }

    internal struct HINSTANCE__
    {
    }

    internal unsafe delegate IntPtr WNDPROC(HWND__* hWnd, UInt32 msg, UIntPtr wParam, IntPtr lParam);

    internal struct WNDCLASSW
    {
        public UInt32 style;
        public IntPtr lpfnWndProc;
        public Int32 cbClsExtra, cbWndExtra;
        public IntPtr hInstance, hIcon, hCursor, hbrBackground, lpszMenuName, lpszClassName;
    }

    internal static unsafe class Functions
    {
        // The engine's log level; SetLogLevel sets it before InitializeRh reads it.
        internal static ApolloEngineManaged.LogLevel Level;

        /// <summary>
        /// 0xFFFFFFFF casts to -1 and waits forever; any other value above Int32.MaxValue turns
        /// negative and makes Thread.Sleep throw.
        /// </summary>
        internal static void Sleep(UInt32 milliseconds) => Thread.Sleep((Int32)milliseconds);

        [DllImport("user32.dll")]
        internal static extern Int32 PostMessageW(HWND__* hWnd, UInt32 msg, UIntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern UInt32 RegisterWindowMessageW(String name);

        [DllImport("user32.dll")]
        internal static extern UInt16 RegisterClassW(WNDCLASSW* wndClass);

        [DllImport("user32.dll")]
        internal static extern Int32 UnregisterClassW(IntPtr atom, HINSTANCE__* hInstance);

        [DllImport("user32.dll")]
        internal static extern HWND__* CreateWindowExW(UInt32 exStyle, IntPtr atom, IntPtr title, UInt32 style,
            Int32 x, Int32 y, Int32 width, Int32 height, HWND__* parent, IntPtr menu, HINSTANCE__* hInstance, IntPtr param);

        [DllImport("user32.dll")]
        internal static extern Int32 DestroyWindow(HWND__* hWnd);

        [DllImport("user32.dll")]
        internal static extern IntPtr DefWindowProcW(HWND__* hWnd, UInt32 msg, UIntPtr wParam, IntPtr lParam);
    }
}
