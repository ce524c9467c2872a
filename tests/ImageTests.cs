using System.Drawing;
using Xunit;

public class ImageTests : StandInTest
{
    [Fact]
    public void NormalizeCentresTheImageOnABlackSquare()
    {
        var normalized = sc.Normalize(White(60, 20));

        Bitmap square = (Bitmap)normalized.Item2;
        Assert.Equal(new Size(60, 60), square.Size);
        // A 60 x 20 image centred on a 60 x 60 square leaves 20 black rows above and below it. So
        // (0, 0) is black and the centre is white.
        Assert.Equal(Color.White.ToArgb(), square.GetPixel(30, 30).ToArgb());
        Assert.Equal(Color.Black.ToArgb(), square.GetPixel(0, 0).ToArgb());
    }

    [Fact]
    public void FiberOrientationsGiveTheAngleOfTheDrawnLine()
    {
        Bitmap line = Line(200, 200, 30);

        var inDisc = sc.FiberOrientation(line, " ", 100, 100, 80);
        Assert.Equal("", inDisc.Item1.type);
        // Line draws with y downwards, like the image coordinates the angle is measured in, so a
        // 30° line reads about 30°. The range allows for the 5 px pen's rasterisation.
        Assert.InRange(inDisc.Item2, 28f, 32f);
        Assert.Equal(line.Size, inDisc.Item3.Size);

        var local = sc.LocalFiberOrientation(Line(200, 200, -60));
        Assert.InRange(local.Item2, -62f, -58f);
        // The answer image carries the red line through its centre pixel.
        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)local.Item3).GetPixel(100, 100).ToArgb());
    }

    [Fact]
    public void FodIsFoundWhereTheImageDiffersFromTheReference()
    {
        Bitmap reference = Line(100, 100, 0);
        Bitmap spotted = Line(100, 100, 0);
        using (Graphics g = Graphics.FromImage(spotted))
            g.FillEllipse(Brushes.Black, 10, 10, 8, 8);

        Assert.Equal("", sc.AddReference(" ", reference).type);
        Assert.False(sc.DetectFOD(" ", reference).Item2);
        var found = sc.DetectFOD(" ", spotted);
        Assert.True(found.Item2);
        Assert.Equal(Color.White.ToArgb(), ((Bitmap)found.Item3).GetPixel(14, 14).ToArgb());

        var both = sc.FiberOrientationAndFOD(spotted, " ", 50, 50, 40);
        // The spot is small against the horizontal line, so the angle stays near 0 while FOD is
        // still found.
        Assert.InRange(both.Item2, -2f, 2f);
        Assert.True(both.Item3);
        // A 50 x 50 image is compared with the 100 x 100 reference and is refused.
        Assert.Equal("The image and the FOD reference differ in size", sc.DetectFOD(" ", White(50, 50)).Item1.text);
    }

    [Fact]
    public void FodAndGapsNeedTheirReference()
    {
        Assert.Equal("No FOD reference", sc.DetectFOD(" ", White(50, 50)).Item1.text);
        Assert.Equal("No gap reference", sc.GetGap(" ", White(9, 9), White(9, 9), White(9, 9), White(9, 9)).Item1.text);
        Assert.Equal("No gap reference", sc.Edges(" ", White(9, 9), White(9, 9), White(9, 9), White(9, 9)).Item1.text);
    }

    [Fact]
    public void GapsAndEdgesAreMeasuredAgainstTheGapReference()
    {
        Bitmap band = Dark(100, 40, new Rectangle(30, 0, 10, 40));
        Assert.Equal("", sc.AddGapReference(" ", Dark(100, 40, new Rectangle(20, 0, 80, 40))).type);

        var gap = sc.GetGap(" ", band, Dark(100, 40, new Rectangle(50, 0, 4, 40)), band, band);
        // Each value is the width of the dark band in one view: 10 for the bands at x 30, and 4
        // for the band at x 50.
        Assert.Equal(new[] { 10f, 4f, 10f, 10f }, gap.Item2);
        // (35, 20) lies inside the first 10 px band, which the answer image marks in red.
        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)gap.Item3).GetPixel(35, 20).ToArgb());

        var edges = sc.Edges(" ", band, band, band, Dark(100, 40, new Rectangle(60, 0, 10, 40)));
        // The expected values match each band's left edge less the reference's left edge at x 20:
        // 30 - 20 = 10 and 60 - 20 = 40. The second array holds the left edges themselves.
        Assert.Equal(new[] { 10f, 10f, 10f, 40f }, edges.Item2);
        Assert.Equal(new[] { 30f, 30f, 30f, 60f }, edges.Item3);
    }
}
