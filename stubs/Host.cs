// Stand-in for the host CAD program: only the types and members that the plug-in, its example and
// tests use. It draws nothing; a scene counts its updates.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using DxWrapper;

namespace SpaceClaim
{
    public enum Renderer { Dx, Ogl }

    public static class Debug
    {
        public static void Assert(Boolean condition, String message)
        {
            if (!condition)
                Trace.WriteLine($"Assertion failed: {message}");
        }
    }
}

namespace SpaceClaim.UserInterface
{
    public enum UpdateSceneType { Manual }

    public interface ISpecialResultsProxy : IDisposable
    {
        Int32 InitializeRh();
        void OnDeviceDestroying();
        void OnDeviceReset();
        void OnActiveWindowChanged(IHostWindow window);
        void OnCameraChanged(GraphicsScene scene);
        Boolean BeginScene(GraphicsScene scene);
        void OnPaintComposite(Surface surf, Surface depth);
        Boolean HasOpaqueBodies { get; }
        Boolean HasTransparentBodies { get; }
        void EndScene(GraphicsScene scene);
        void SetLogLevel(Int32 level);
        GraphicsScene ActiveScene();
        Byte[] GetResource(String resource);
        void OnStartAnimation();
        void OnStopAnimation();
        UInt32 RequestRepaintSleepTime { get; }
        void SetRequestRepaintSleepTime(UInt32 sleep);
        void SetTraceRequestRepaintDelay(Boolean trace);
    }

    public interface IHostWindow
    {
        GraphicsScene ActiveView { get; }
        Context RootContext { get; }
    }

    public class Context
    {
        public Units Units = new Units();
    }

    public class Units
    {
        public Boolean IsLengthScaleSmall;
    }

    public class Window : IHostWindow
    {
        public GraphicsScene ActiveView { get; set; }
        public Context RootContext { get; } = new Context();

        // The host's UI-thread pump: dispatches posted messages until the queue is empty.
        public static unsafe void Pump()
        {
            var msg = stackalloc Byte[64];
            while (PeekMessageW(msg, null, 0, 0, 1))
                DispatchMessageW(msg);
        }

        [DllImport("user32.dll")]
        static extern unsafe Boolean PeekMessageW(Byte* msg, void* hWnd, UInt32 min, UInt32 max, UInt32 remove);

        [DllImport("user32.dll")]
        static extern unsafe IntPtr DispatchMessageW(Byte* msg);
    }

    public class GraphicsScene
    {
        public static Stopwatch Stopwatch { get; } = Stopwatch.StartNew();

        public IHostWindow HostWindow;
        public Boolean IsInDummyWindow, IsDisposed, TestingPerformance;
        public Transform4 TransformView, TransformProj;
        public Rectangle ViewRect;
        public Int32 Updates;

        public void UpdateScene(UpdateSceneType type, Boolean arg1, Boolean arg2) => Updates++;
    }
}
