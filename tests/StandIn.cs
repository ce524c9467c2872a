using System;
using System.Drawing;
using SmartControlServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the Smart Control stand-in (stubs/SmartControlServer) in this process, with two cameras.
public class StandIn : IDisposable
{
    /// <summary>
    /// Two cameras, as CameraTests expects.
    /// </summary>
    readonly Server _server = new Server(2);

    public StandIn()
    {
        _server.Start();
    }

    public void Dispose()
    {
        _server.Stop();
    }
}

/// <summary>
/// One server is started for all StandInTest classes and stopped after the last.
/// </summary>
[CollectionDefinition("stand-in")]
public class StandInCollection : ICollectionFixture<StandIn>
{
}

// Each test connects with SmartControl() and leaves a fresh instance behind it.
[Collection("stand-in")]
public abstract class StandInTest : IDisposable
{
    protected readonly SmartControl sc = new SmartControl();

    protected StandInTest()
    {
        Assert.True(sc.Connect());
    }

    public virtual void Dispose()
    {
        // Leaves a fresh instance for the next test, whose Output must hold only its own requests.
        sc.DisconnectAndRemoveInstance();
    }

    protected string Output()
    {
        return sc.GetOutput().Item2;
    }

    protected static Bitmap White(int width, int height)
    {
        Bitmap image = new Bitmap(width, height);
        using (Graphics g = Graphics.FromImage(image))
            g.Clear(Color.White);
        return image;
    }

    // A white image with black rectangles
    protected static Bitmap Dark(int width, int height, params Rectangle[] rectangles)
    {
        Bitmap image = White(width, height);
        using (Graphics g = Graphics.FromImage(image))
            foreach (Rectangle r in rectangles)
                g.FillRectangle(Brushes.Black, r);
        return image;
    }

    // A white image with a thick black line through its centre at the angle, in degrees (y downwards)
    protected static Bitmap Line(int width, int height, double angle)
    {
        Bitmap image = White(width, height);
        // The half-length is the width, so the line crosses the whole image at any angle when
        // width ≥ height.
        float dx = (float)(width * Math.Cos(angle * Math.PI / 180)), dy = (float)(width * Math.Sin(angle * Math.PI / 180));
        using (Graphics g = Graphics.FromImage(image))
        using (Pen pen = new Pen(Color.Black, 5))
            g.DrawLine(pen, width / 2f - dx, height / 2f - dy, width / 2f + dx, height / 2f + dy);
        return image;
    }
}
