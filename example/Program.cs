// The host's part: loads the plug-in on the stand-in device, starts the engine, draws three frames
// and pumps its messages, then shuts the plug-in down.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using ApolloAdapter;
using DxWrapper;
using DxWrapper.Gx;
using SpaceClaim.UserInterface;
using SpecialResults;

Trace.Listeners.Add(new ConsoleTraceListener());
Device.Renderer = SpaceClaim.Renderer.Ogl;
unsafe { Device.Native = (void*)1; }

var proxy = SpecialResultsProxy.GetProxy();
proxy.SetLogLevel(3);
Console.WriteLine($"InitializeRh {proxy.InitializeRh()}");

var view = Transform4.Scale(1, 1, 1);
view.A23 = -10;
view.A33 = 2;
var window = new Window();
var scene = new GraphicsScene { HostWindow = window, ViewRect = new Rectangle(0, 0, 800, 600), TransformView = view, TransformProj = Transform4.Scale(1.5, 2, -1) };
window.ActiveView = scene;
proxy.OnActiveWindowChanged(window);
proxy.OnCameraChanged(scene);

var engine = ApolloGraphics.GetApolloEngineGraphics(ApolloGraphics.Instance);
for (var frame = 1; frame <= 3; frame++)
{
    proxy.BeginScene(scene);
    proxy.EndScene(scene);
    // Waits at most a second for the update that the frame's draw request asks for.
    for (var wait = 0; scene.Updates < frame && wait < 100; wait++)
    {
        Thread.Sleep(10);
        Window.Pump();
    }
    Console.WriteLine($"Frame {frame}: engine {engine.Width}x{engine.Height}, {engine.Frames} frames; scene updates {scene.Updates}");
}

Console.WriteLine($"Model view: {String.Join(" ", engine.ModelView)}");
Console.WriteLine($"Projection: {String.Join(" ", engine.Projection)}");
Console.WriteLine($"Resource Placeholder: {proxy.GetResource("Placeholder").Length} bytes");
proxy.Dispose();
