// Stand-in for the simulation engine and its adapter: renders nothing, records what the plug-in
// sends and answers what a test or the example set.
using System;

namespace ApolloAdapter
{
    public class ApolloGraphics
    {
        public static ApolloGraphics Instance { get; } = new ApolloGraphics();

        readonly ApolloEngineManaged.EngineGraphics m_graphics = new ApolloEngineManaged.EngineGraphics();
        EventHandler m_requestDraw;

        public void AddRequestDrawHandler(EventHandler handler) => m_requestDraw += handler;

        public void RemoveRequestDrawHandler(EventHandler handler) => m_requestDraw -= handler;

        public static ApolloEngineManaged.EngineGraphics GetApolloEngineGraphics(ApolloGraphics graphics) =>
            graphics.m_graphics;

        internal void RequestDraw() => m_requestDraw?.Invoke(this, EventArgs.Empty);
    }
}

namespace ApolloEngineManaged
{
    public enum RHError { RH_ERR_SUCCESS, RH_ERR_FAILED }

    public enum LogLevel { Off, Error, Warning, Info, Debug }

    [Flags]
    public enum DrawFlags { Draw_Geometry = 1, Draw_NamedSelection = 2 }

    public class InitializationOptionsWrapper
    {
        public Boolean UseInternalCamera, AppendToLogs;
        public String LogFileDirectory;
        public LogLevel LoggingLevel;
    }

    public class EngineGraphics
    {
        // Set by a test or the example.
        public RHError Result;
        public Boolean HasOpaqueContent, HasTransparentContent;

        // What the plug-in sent.
        public InitializationOptionsWrapper Options;
        public Single[] ModelView, Projection;
        public DrawFlags Flags;
        public Int32 Width, Height, Frames;

        public RHError Initialize(InitializationOptionsWrapper options)
        {
            Options = options;
            return Result;
        }

        // Copies, as the plug-in refills one array for both matrices.
        public void SetCameraModelView(Single[] view) => ModelView = (Single[])view.Clone();

        public void SetCameraProjection(Single[] proj) => Projection = (Single[])proj.Clone();

        public void SetDrawFlagsNoRepaint(DrawFlags flags) => Flags = flags;

        public void Resize(Int32 width, Int32 height)
        {
            Width = width;
            Height = height;
        }

        public void DrawFinalize() => Frames++;

        // A live engine asks for its next frame here.
        public void ProcessFrameRequests() => ApolloAdapter.ApolloGraphics.Instance.RequestDraw();
    }
}
