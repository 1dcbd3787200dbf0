using System;
using System.Runtime.InteropServices;

using static SpecialResults.Functions;

namespace SpecialResults
{
    // The message-only window that turns the repaint thread's posted message into a scene update
    // on the host's UI thread.
    public partial class SpecialResultsProxy
    {
        // Referenced while the class is registered, as user32 keeps only a pointer to it.
        internal static WNDPROC m_wndProc;

        ~SpecialResultsProxy()
        {
            Dispose(false);
        }

        static unsafe IntPtr WndProc(HWND__* hWnd, UInt32 msg, UIntPtr wParam, IntPtr lParam)
        {
            if (msg == WM_REPAINT_SCENE)
                return (IntPtr)m_proxy.OnRepaintScene();
            return DefWindowProcW(hWnd, msg, wParam, lParam);
        }

        internal static unsafe void InitDispatcher()
        {
            WM_REPAINT_SCENE = RegisterWindowMessageW("SpecialResults.RepaintScene");
            m_moduleHandle = (HINSTANCE__*)Marshal.GetHINSTANCE(typeof(SpecialResultsProxy).Module);
            m_wndProc = WndProc;

            fixed (Char* name = "SpecialResults.Dispatcher")
            {
                var wndClass = new WNDCLASSW
                {
                    lpfnWndProc = Marshal.GetFunctionPointerForDelegate(m_wndProc),
                    hInstance = (IntPtr)m_moduleHandle,
                    lpszClassName = (IntPtr)name,
                };
                m_atom = RegisterClassW(&wndClass);
            }

            // HWND_MESSAGE (-3) as parent makes a message-only window.
            m_hWnd = CreateWindowExW(0, (IntPtr)m_atom, IntPtr.Zero, 0, 0, 0, 0, 0, (HWND__*)(-3), IntPtr.Zero,
                m_moduleHandle, IntPtr.Zero);
        }

        internal static unsafe void CloseDispatcher()
        {
            DestroyWindow(m_hWnd);
            UnregisterClassW((IntPtr)m_atom, m_moduleHandle);
            m_hWnd = null;
            m_atom = 0;
        }
    }
}
