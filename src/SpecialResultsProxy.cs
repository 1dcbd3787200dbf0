/*
 * Connects the host's graphics scenes to the Apollo engine graphics: it starts the engine only
 * when the device renderer is OpenGL, sends it camera matrices, and wraps each frame in BeginScene
 * and EndScene. Draw requests from the engine only set a flag. A background thread checks that
 * flag every m_sleep milliseconds and posts WM_REPAINT_SCENE to m_hWnd. OnRepaintScene updates the
 * active scene manually. GetProxy keeps one shared instance, and Dispose removes the handler,
 * stops the thread and then closes the dispatcher.
 */
using System;
using System.IO;
using System.Threading;

using DxWrapper;

using ApolloGraphics = ApolloAdapter.ApolloGraphics;

using ISpecialResultsProxy = SpaceClaim.UserInterface.ISpecialResultsProxy;
using GraphicsScene = SpaceClaim.UserInterface.GraphicsScene;
using IHostWindow = SpaceClaim.UserInterface.IHostWindow;

using static SpecialResults.Functions;

namespace SpecialResults
{
    public partial class SpecialResultsProxy : ISpecialResultsProxy
    {
        /// <summary>
        /// Set only in InitializeRh under the OpenGL renderer and cleared by OnDeviceDestroying;
        /// BeginScene accepts a scene only while it is non-null.
        /// </summary>
        internal unsafe Ogl.CNativeDevice* m_ptNativeDevice;
        internal IHostWindow m_activeWindow;
        internal GraphicsScene m_activeScene;
        internal Boolean m_bInitialized;
        /// <summary>
        /// Last view size sent to the engine; BeginScene compares it with the scene's ViewRect to
        /// decide on a resize.
        /// </summary>
        internal Int32 m_sizeX;
        internal Int32 m_sizeY;
        internal UInt32 m_sleep;
        internal Boolean m_traceDelay;
        /// <summary>
        /// Loop condition of RunInThread; clearing it lets the thread exit after its current sleep.
        /// </summary>
        internal Boolean m_threadRunning;
        /// <summary>
        /// Several draw requests within one polling interval collapse into one posted repaint,
        /// because the thread clears this when it posts.
        /// </summary>
        internal Boolean m_askRepaint;
        /// <summary>
        /// Counts OnRepaintScene calls; when tracing is on, every 100th call is traced.
        /// </summary>
        internal UInt32 m_askRepaintCnt;
        internal Boolean m_painting;
        internal Boolean m_resize;
        internal Boolean m_animating;
        /// <summary>
        /// Stopwatch time of the last posted repaint; m_delay holds the gap between the last two
        /// posts.
        /// </summary>
        internal Int64 m_time;
        internal Double m_delay;
        internal Thread m_checkRepaintThread;

        internal static UInt16 m_atom;
        internal static unsafe HWND__* m_hWnd;
        internal static unsafe HINSTANCE__* m_moduleHandle;
        // windows messages
        internal static UInt32 WM_REPAINT_SCENE;

        internal static SpecialResultsProxy m_proxy;

        void CheckThreadStopped()
        {
            SpaceClaim.Debug.Assert(!m_threadRunning, "threadRunning");
        }

        /// <summary>
        /// The handler goes first so no new requests arrive, and the thread is joined before
        /// CloseDispatcher, so its last post is already made.
        /// </summary>
        void ReleaseResources()
        {
            ApolloGraphics.Instance.RemoveRequestDrawHandler(RequestDrawHandler);

            StopAnimationThread();

            CloseDispatcher();

            CheckThreadStopped();
        }


        public static ISpecialResultsProxy GetProxy()
        {
            if (m_proxy == null)
                m_proxy = new SpecialResultsProxy();
            return m_proxy;
        }


        /// <summary>
        /// Returns the engine's result code as Int32, or 0 without starting anything when the
        /// renderer is not OpenGL; the dispatcher and thread start only on success.
        /// </summary>
        public virtual unsafe Int32 InitializeRh()
        {
            if (DxWrapper.Gx.Device.Renderer == SpaceClaim.Renderer.Ogl)
            {
                m_ptNativeDevice = (Ogl.CNativeDevice*)DxWrapper.Gx.Device.Native;

                // Logs are appended under SpaceClaim\Log Files in the user's roaming application
                // data folder.
                var folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    @"SpaceClaim\Log Files");

                var options = new ApolloEngineManaged.InitializationOptionsWrapper();
                options.UseInternalCamera = false;
                options.LogFileDirectory = folder;
                // The level set by SetLogLevel before this call is the one handed to the engine.
                options.LoggingLevel = Level;
                options.AppendToLogs = true;

                System.Diagnostics.Trace.WriteLine($"Discovery Live Log Level: {options.LoggingLevel}");

                var rc = ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).Initialize(options);

                System.Diagnostics.Trace.WriteLine($"Initialize Discovery Live: {rc}");

                if (rc == ApolloEngineManaged.RHError.RH_ERR_SUCCESS)
                {
                    InitDispatcher();

                    m_checkRepaintThread = new Thread(RunInThread);
                    // Set before the start, so a Dispose that comes first still stops the thread.
                    m_threadRunning = true;
                    m_checkRepaintThread.Start();

                    m_bInitialized = true;
                }

                return (Int32)rc;
            }
            return 0;
        }


        /// <summary>
        /// Only the pointer is dropped; BeginScene then rejects every scene until InitializeRh sets
        /// it again.
        /// </summary>
        public virtual unsafe void OnDeviceDestroying()
        {
            m_ptNativeDevice = null;
        }


        public virtual void OnDeviceReset()
        {
        }


        public virtual void OnActiveWindowChanged(IHostWindow window)
        {
            m_activeWindow = window;
            // A null window leaves a null scene, so BeginScene rejects every scene and
            // OnRepaintScene skips its update.
            m_activeScene = window?.ActiveView;
        }


        public virtual void OnCameraChanged(GraphicsScene scene)
        {
            if (!scene.IsInDummyWindow)
            {
                Transform4 viewTransform = scene.TransformView;
                Transform4 projTransform = scene.TransformProj;

                //Z offset
                double invz = 1 / viewTransform.A33;
                Transform4 invTransform = Transform4.Scale(invz, invz, invz);
                viewTransform.A33 = 1.0;
                projTransform = invTransform * projTransform;

                // For small length units both matrices are premultiplied by Scale(1000), and the
                // view is also postmultiplied by the inverse scale, giving S·V·S⁻¹.
                if (scene.HostWindow.RootContext.Units.IsLengthScaleSmall)
                {
                    Transform4 scaleTransform = Transform4.Scale(1000.0, 1000.0, 1000.0);
                    projTransform = scaleTransform * projTransform;
                    viewTransform = scaleTransform * viewTransform;
                    scaleTransform.Invert();
                    viewTransform = viewTransform * scaleTransform;
                }

                // Flattened row by row, A00 to A03 first; element 15 is 1 to match the A33 reset
                // above.
                float[] view = new float[16];
                view[0] = (float)viewTransform.A00;
                view[1] = (float)viewTransform.A01;
                view[2] = (float)viewTransform.A02;
                view[3] = (float)viewTransform.A03;
                view[4] = (float)viewTransform.A10;
                view[5] = (float)viewTransform.A11;
                view[6] = (float)viewTransform.A12;
                view[7] = (float)viewTransform.A13;
                view[8] = (float)viewTransform.A20;
                view[9] = (float)viewTransform.A21;
                view[10] = (float)viewTransform.A22;
                view[11] = (float)viewTransform.A23;
                view[12] = (float)viewTransform.A30;
                view[13] = (float)viewTransform.A31;
                view[14] = (float)viewTransform.A32;
                view[15] = 1.0f;
                ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).SetCameraModelView(view);

                // Reuses the view array after SetCameraModelView and overwrites all 16 entries,
                // including A33.
                float[] proj = view;
                proj[0] = (float)projTransform.A00;
                proj[1] = (float)projTransform.A01;
                proj[2] = (float)projTransform.A02;
                proj[3] = (float)projTransform.A03;
                proj[4] = (float)projTransform.A10;
                proj[5] = (float)projTransform.A11;
                proj[6] = (float)projTransform.A12;
                proj[7] = (float)projTransform.A13;
                proj[8] = (float)projTransform.A20;
                proj[9] = (float)projTransform.A21;
                proj[10] = (float)projTransform.A22;
                proj[11] = (float)projTransform.A23;
                proj[12] = (float)projTransform.A30;
                proj[13] = (float)projTransform.A31;
                proj[14] = (float)projTransform.A32;
                proj[15] = (float)projTransform.A33;
                ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).SetCameraProjection(proj);

                // Selects geometry and named-selection drawing without asking for a repaint.
                ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).SetDrawFlagsNoRepaint(
                    ApolloEngineManaged.DrawFlags.Draw_Geometry | ApolloEngineManaged.DrawFlags.Draw_NamedSelection);
            }
        }


        /// <summary>
        /// Accepts only the active scene, and only while a native device exists; a size change is
        /// recorded here and applied in EndScene.
        /// </summary>
        public virtual unsafe Boolean BeginScene(GraphicsScene scene)
        {
            m_painting = false;

            if (m_ptNativeDevice != null)
            {
                if (m_activeScene == scene)
                {
                    var rect = m_activeScene.ViewRect;
                    if (m_sizeX != rect.Width || m_sizeY != rect.Height)
                        m_resize = true;
                    m_painting = true;
                }
            }

            return m_painting;
        }


        public virtual void OnPaintComposite(Surface surf, Surface depth)
        {
        }


        public virtual Boolean HasOpaqueBodies =>
            ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).HasOpaqueContent;


        public virtual Boolean HasTransparentBodies =>
            ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).HasTransparentContent;


        public virtual void EndScene(GraphicsScene scene)
        {
            // Runs only after an accepted BeginScene; clearing m_painting below makes a second
            // EndScene do nothing.
            if (m_painting)
            {
                // Resize goes before DrawFinalize so the engine draws at the new size.
                if (m_resize)
                    Resize();

                ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).DrawFinalize();

                ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).ProcessFrameRequests();

                m_painting = false;
            }
        }


        public virtual void SetLogLevel(Int32 level)
        {
            // Any Int32 is cast to the enum as it is.
            Level = (ApolloEngineManaged.LogLevel)level;
        }


        public virtual GraphicsScene ActiveScene() => m_activeScene;


        public virtual Byte[] GetResource(String resource)
        {
            // The `as` cast yields null when the resource is missing or is not a byte array.
            return Manager.m_instance.m_resourceManager.GetObject(resource) as Byte[];
        }

        public virtual void OnStartAnimation()
        {
            m_animating = true;
        }


        public virtual void OnStopAnimation()
        {
            m_animating = false;
        }


        public virtual UInt32 RequestRepaintSleepTime => m_sleep;


        public virtual void SetRequestRepaintSleepTime(UInt32 sleep)
        {
            m_sleep = sleep;
        }


        public virtual void SetTraceRequestRepaintDelay(Boolean trace)
        {
            m_traceDelay = trace;
        }


        internal SpecialResultsProxy()
        {
            // Creates the shared Manager that GetResource reads, if none exists yet.
            if (Manager.m_instance == null)
                Manager.m_instance = new Manager();

            m_bInitialized = false;

            m_activeScene = null;
            m_sizeX = 0;
            m_sizeY = 0;

            // Registered from construction, so requests made before InitializeRh already set
            // m_askRepaint.
            ApolloGraphics.Instance.AddRequestDrawHandler(RequestDrawHandler);

            m_sleep = 10; // 10ms

            m_traceDelay = false;
            m_painting = false;

            // Starts true so the first painted frame always sizes the engine.
            m_resize = true;

            m_animating = false;

            m_askRepaint = false;
            m_askRepaintCnt = 0;
        }


        /// <summary>
        /// Only raises the flag; RunInThread turns it into a posted message on its next pass.
        /// </summary>
        internal void RequestDrawHandler(
            Object sender,
            EventArgs args)
        {
            m_askRepaint = true;
        }


        /// <summary>
        /// Needs a non-null m_activeScene, which EndScene guarantees through BeginScene; the camera
        /// is sent again and the draw flags go back to geometry only.
        /// </summary>
        internal void Resize()
        {
            var rect = m_activeScene.ViewRect;
            m_sizeX = rect.Width;
            m_sizeY = rect.Height;

            ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).Resize(m_sizeX, m_sizeY);

            OnCameraChanged(m_activeScene);

            ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance).SetDrawFlagsNoRepaint(
                ApolloEngineManaged.DrawFlags.Draw_Geometry);

            m_resize = false;
        }


        /// <summary>
        /// The do-while sleeps and checks once even if m_threadRunning is already false.
        /// </summary>
        internal unsafe void RunInThread()
        {
            do
            {
                Sleep(m_sleep);

                if (m_askRepaint)
                {
                    var time = GraphicsScene.Stopwatch.ElapsedMilliseconds;
                    // Posts at 1000 ms and then 1012 ms give m_delay 12 when m_sleep is 10.
                    m_delay = time - m_time;
                    m_time = time;

                    m_askRepaint = false;

                    // Without a window handle the request is consumed but no message is sent.
                    if (m_hWnd != null)
                        PostMessageW(m_hWnd, WM_REPAINT_SCENE, 0, 0);
                }
            }
            while (m_threadRunning);
        }


        /// <summary>
        /// Always returns 0. The update is skipped when there is no scene, when it is disposed, or
        /// while performance testing runs.
        /// </summary>
        internal unsafe Int64 OnRepaintScene()
        {
            ++m_askRepaintCnt;

            if ((m_activeScene != null) && !m_activeScene.IsDisposed && !m_activeScene.TestingPerformance)
            {
                m_activeScene.UpdateScene(SpaceClaim.UserInterface.UpdateSceneType.Manual, false, false);
            }

            if (m_traceDelay && m_askRepaintCnt % 100 == 0)
            {
                System.Diagnostics.Trace.WriteLine($"ash request repaint delay: actual {m_delay} (set {m_sleep})");
            }

            return 0;
        }


        /// <summary>
        /// Clears the scene first and joins the thread before returning; a second call only clears
        /// the scene again.
        /// </summary>
        internal void StopAnimationThread()
        {
            m_activeScene = null;
            if (m_threadRunning)
            {
                m_threadRunning = false;
                m_checkRepaintThread.Join();
                m_checkRepaintThread = null;
            }
        }


        /// <summary>
        /// The finalizer path releases nothing and only asserts that the thread was already
        /// stopped.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
                ReleaseResources();
            else
            {
                CheckThreadStopped();
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
