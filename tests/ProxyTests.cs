using System;
using System.Drawing;
using System.Threading;
using ApolloAdapter;
using ApolloEngineManaged;
using DxWrapper;
using DxWrapper.Gx;
using SpaceClaim;
using SpaceClaim.UserInterface;
using SpecialResults;
using Xunit;

// One class, run one test at a time: the proxy is one per process. Only the lifecycle test starts
// the engine and disposes the proxy, and no other test relies on its thread.
public unsafe class ProxyTests
{
    static readonly ISpecialResultsProxy Proxy = SpecialResultsProxy.GetProxy();
    static readonly EngineGraphics Engine = ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance);

    static GraphicsScene Activate()
    {
        var window = new Window();
        // The 800x600 view rectangle is the size that Frames later expects the engine to be
        // resized to.
        window.ActiveView = new GraphicsScene { HostWindow = window, ViewRect = new Rectangle(0, 0, 800, 600) };
        Proxy.OnActiveWindowChanged(window);
        return window.ActiveView;
    }

    /// <summary>
    /// Returns InitializeRh's result, which the tests expect to be 0 on success and the engine's
    /// RHError, cast to Int32, when the engine refuses.
    /// </summary>
    static Int32 Start(Renderer renderer, RHError result)
    {
        Device.Renderer = renderer;
        Device.Native = (void*)1;
        Engine.Result = result;
        return Proxy.InitializeRh();
    }

    // Lets the repaint thread poll, then runs the host's pump.
    static void Pump()
    {
        // Window.Pump dispatches only what is already queued and never waits, so the sleep comes
        // first; a message posted after it stays queued until a later Pump.
        Thread.Sleep(100);
        Window.Pump();
    }

    [Fact]
    public void StartRepaintAndShutdown()
    {
        // This is set before Start because InitializeRh reads the level when it builds the options
        // checked below.
        Proxy.SetLogLevel((Int32)LogLevel.Info);
        Assert.Equal(0, Start(Renderer.Ogl, RHError.RH_ERR_SUCCESS));
        Assert.False(Engine.Options.UseInternalCamera);
        Assert.Equal(LogLevel.Info, Engine.Options.LoggingLevel);
        Assert.True(Engine.Options.AppendToLogs);
        Assert.EndsWith("Log Files", Engine.Options.LogFileDirectory);

        // Draw requests left by other tests reach the scene that was active then.
        Pump();
        var scene = Activate();
        // Three requests made between two pumps are expected to give the active scene a single
        // update, not three.
        for (var i = 0; i < 3; i++)
            Engine.ProcessFrameRequests();
        Pump();
        Assert.Equal(1, scene.Updates);

        // Neither a scene under performance testing nor a disposed one is updated: the count stays
        // at 1 after a request under each flag.
        scene.TestingPerformance = true;
        Engine.ProcessFrameRequests();
        Pump();
        scene.TestingPerformance = false;
        scene.IsDisposed = true;
        Engine.ProcessFrameRequests();
        Pump();
        Assert.Equal(1, scene.Updates);

        // After Dispose, a request no longer reaches even a newly activated scene.
        Proxy.Dispose();
        scene = Activate();
        Engine.ProcessFrameRequests();
        Pump();
        Assert.Equal(0, scene.Updates);
    }

    [Fact]
    public void StartWithoutEngine()
    {
        // Options is cleared so that null afterwards shows that the Dx renderer returned 0 without
        // initializing the engine.
        Engine.Options = null;
        Assert.Equal(0, Start(Renderer.Dx, RHError.RH_ERR_SUCCESS));
        Assert.Null(Engine.Options);

        // With OpenGL and a refused start, RH_ERR_FAILED (1) comes back as the result, and a later
        // draw request updates no scene.
        Assert.Equal((Int32)RHError.RH_ERR_FAILED, Start(Renderer.Ogl, RHError.RH_ERR_FAILED));
        var scene = Activate();
        Engine.ProcessFrameRequests();
        Pump();
        Assert.Equal(0, scene.Updates);
    }

    [Fact]
    public void CameraAndContent()
    {
        var scene = Activate();
        var view = Transform4.Scale(1, 1, 1);
        view.A03 = 2;
        view.A30 = 4000;
        view.A33 = 2;
        scene.TransformView = view;
        var proj = Transform4.Scale(4, 4, 4);
        proj.A32 = 3;
        scene.TransformProj = proj;

        // The expected arrays follow Transform4's field order. The view's A33 of 2 comes out as 1
        // and the projection's diagonal of 4 as 2, while the 2, the 4000 and the 3 pass through
        // unchanged.
        Proxy.OnCameraChanged(scene);
        Assert.Equal(new Single[] { 1, 0, 0, 2, 0, 1, 0, 0, 0, 0, 1, 0, 4000, 0, 0, 1 }, Engine.ModelView);
        Assert.Equal(new Single[] { 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 2, 0, 0, 0, 3, 1 }, Engine.Projection);

        // With a small length scale, the entry at index 3 goes from 2 to 2000 and the one at index
        // 12 from 4000 to 4. The projection's diagonal goes from 2 to 2000, while its 3 and final
        // 1 stay.
        scene.HostWindow.RootContext.Units.IsLengthScaleSmall = true;
        Proxy.OnCameraChanged(scene);
        Assert.Equal(new Single[] { 1, 0, 0, 2000, 0, 1, 0, 0, 0, 0, 1, 0, 4, 0, 0, 1 }, Engine.ModelView);
        Assert.Equal(new Single[] { 2000, 0, 0, 0, 0, 2000, 0, 0, 0, 0, 2000, 0, 0, 0, 3, 1 }, Engine.Projection);

        scene.IsInDummyWindow = true;
        // ModelView is cleared first, so null afterwards proves that no camera was sent for a
        // scene in a dummy window.
        Engine.ModelView = null;
        Proxy.OnCameraChanged(scene);
        Assert.Null(Engine.ModelView);

        // The two body properties are expected to follow the engine's two content flags
        // independently.
        Engine.HasOpaqueContent = true;
        Assert.True(Proxy.HasOpaqueBodies && !Proxy.HasTransparentBodies);
        Engine.HasOpaqueContent = false;
        Engine.HasTransparentContent = true;
        Assert.True(!Proxy.HasOpaqueBodies && Proxy.HasTransparentBodies);
    }

    [Fact]
    public void Frames()
    {
        // A refused engine start still sets the device, and starts no thread.
        Start(Renderer.Ogl, RHError.RH_ERR_FAILED);
        var scene = Activate();
        // A scene that is not the active window's view is refused.
        Assert.False(Proxy.BeginScene(new GraphicsScene()));
        // The counter is read here because other tests may already have advanced the shared
        // engine's frame count.
        var frames = Engine.Frames;
        Assert.True(Proxy.BeginScene(scene));
        // The first frame at a new size resizes the engine, counts one frame and re-sends the
        // camera, which the cleared ModelView reveals.
        Engine.ModelView = null;
        Proxy.EndScene(scene);
        Assert.Equal((800, 600, frames + 1), (Engine.Width, Engine.Height, Engine.Frames));
        Assert.NotNull(Engine.ModelView);

        // Same size: the camera is not re-sent.
        Engine.ModelView = null;
        Proxy.BeginScene(scene);
        Proxy.EndScene(scene);
        Assert.Null(Engine.ModelView);

        // At 320x200 the engine is resized again, and frames + 3 counts the three EndScene calls
        // so far.
        scene.ViewRect = new Rectangle(0, 0, 320, 200);
        Proxy.BeginScene(scene);
        Proxy.EndScene(scene);
        Assert.Equal((320, 200, frames + 3), (Engine.Width, Engine.Height, Engine.Frames));

        // Once the device is being destroyed, BeginScene refuses and EndScene draws nothing, so
        // the count stays at frames + 3.
        Proxy.OnDeviceDestroying();
        Assert.False(Proxy.BeginScene(scene));
        Proxy.EndScene(scene);
        Assert.Equal(frames + 3, Engine.Frames);
    }

    [Fact]
    public void Resources()
    {
        // Placeholder is expected to be 16 zero bytes, and an unknown name gives null rather than
        // throwing.
        Assert.Equal(new Byte[16], Proxy.GetResource("Placeholder"));
        Assert.Null(Proxy.GetResource("Unknown"));
    }
}
