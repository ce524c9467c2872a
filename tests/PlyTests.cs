/*
 * Checks the DXF, stitching, detection, report and acquisition answers through the wrapper. Each
 * test gets its own temporary folder, created in the constructor and deleted in Dispose once the
 * connection has ended. Dxf writes a minimal ENTITIES section there, with three closed four-corner
 * polylines. Metrology calibrates configuration 0 so that a 100 px wide plate is 100 / scale mm.
 * The expected numbers follow from those rectangles and scales.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class PlyTests : StandInTest
{
    /// <summary>
    /// A new GUID name under the temp folder, so the tests' files do not clash.
    /// </summary>
    readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public PlyTests()
    {
        Directory.CreateDirectory(_folder);
    }

    public override void Dispose()
    {
        // The connection is ended first, then the folder is deleted with everything Dxf and the
        // image tests wrote into it.
        base.Dispose();
        Directory.Delete(_folder, true);
    }

    // A DXF of three rectangular plies: L1_0 centred on (50, 25), L1_1 on (250, 25), L2_2 on (20, 120)
    string Dxf()
    {
        StringBuilder dxf = new StringBuilder("0\nSECTION\n2\nENTITIES\n");
        foreach (var r in new[] { Tuple.Create("L1", new RectangleF(0, 0, 100, 50)), Tuple.Create("L1", new RectangleF(200, 0, 100, 50)), Tuple.Create("L2", new RectangleF(0, 100, 40, 40)) })
        {
            // Per DXF group codes: 0 is the entity type, 8 the layer name, 90 the vertex count,
            // then 10 and 20 give x and y for each corner.
            dxf.Append("0\nLWPOLYLINE\n8\n" + r.Item1 + "\n90\n4\n");
            // The corners go around the rectangle: top left, top right, bottom right, bottom left.
            foreach (PointF p in new[] { r.Item2.Location, new PointF(r.Item2.Right, r.Item2.Top), new PointF(r.Item2.Right, r.Item2.Bottom), new PointF(r.Item2.Left, r.Item2.Bottom) })
                dxf.Append("10\n" + p.X + "\n20\n" + p.Y + "\n");
        }
        string path = Path.Combine(_folder, "plies.dxf");
        File.WriteAllText(path, dxf.Append("0\nENDSEC\n0\nEOF\n").ToString());
        return path;
    }

    // Calibrates configuration 0 at the scale given in px per mm, and activates it
    void Metrology(float scale)
    {
        // White(100, 10) is 100 px wide, so a plate width of 100 / scale mm gives scale px per mm.
        // For example, scale 2 means a 50 mm plate.
        sc.Calibrate(0, White(100, 10), 100f / scale, 10f);
        Assert.Equal("", sc.ActivateMetrology(0).type);
    }

    [Fact]
    public void ReadsTheDxfPliesAndDrawsItsLayers()
    {
        Assert.Equal("", sc.ReadDXF(Dxf(), false).type);

        var plies = sc.GetStackingPlies().Item2;
        // Each name is the layer followed by the ply's index across the whole file, not within its
        // layer, hence L2_2.
        Assert.Equal(new[] { "L1_0", "L1_1", "L2_2" }, plies.Select(p => p.name));
        // The positions are the rectangle centres: 0 + 100 / 2 = 50, 200 + 100 / 2 = 250, and 0 +
        // 40 / 2 = 20.
        Assert.Equal(new[] { 50f, 250f, 20f }, plies.Select(p => p.position.x));
        Assert.Equal(new[] { 25f, 25f, 120f }, plies.Select(p => p.position.y));

        // The drawing spans x 0 to 300 and y 0 to 140, counted inclusively, hence 301 x 141. Layer
        // L2 alone spans 40 by 40, hence 41 x 41.
        Assert.Equal(new Size(301, 141), sc.GetDXFImage().Item2.Size);
        Bitmap layer = (Bitmap)sc.GetDXFImage("L2").Item2;
        Assert.Equal(new Size(41, 41), layer.Size);
        // (0, 20) lies on the rectangle's left edge, drawn black, and (20, 20) lies inside it,
        // left white.
        Assert.Equal(Color.Black.ToArgb(), layer.GetPixel(0, 20).ToArgb());
        Assert.Equal(Color.White.ToArgb(), layer.GetPixel(20, 20).ToArgb());
        Assert.Equal("No DXF layer L9", sc.GetDXFImage("L9").Item1.text);

        // Read with true, the plies are no longer kept by layer: L1 is gone, and shooting
        // positions come under ALL.
        Assert.Equal("", sc.ReadDXF(Dxf(), true).type);
        Assert.Equal("No DXF layer L1", sc.GetDXFImage("L1").Item1.text);

        Assert.Equal("", sc.ResetDXFManager().type);
        Assert.Empty(sc.GetStackingPlies().Item2);
        Assert.Equal("No DXF", sc.GetDXFImage().Item1.text);
    }

    [Fact]
    public void ShootingPositionsCoverEachLayer()
    {
        sc.ReadDXF(Dxf(), false);

        // With views of 100 by 50, L1 spans x 0 to 300 and y 0 to 50, giving three views centred
        // at x 50, 150 and 250, at y 25. L2 spans 0 to 40 by 100 to 140 and gets one view, centred
        // at (50, 125).
        var positions = sc.GetShootingPositions(100, 50, 0).Item2;
        Assert.Equal(new[] { 50f, 150f, 250f }, positions["L1"].Select(p => p.x));
        Assert.All(positions["L1"], p => Assert.Equal(25f, p.y));
        Assert.Equal(new[] { 50f, 125f }, new[] { positions["L2"][0].x, positions["L2"][0].y });

        sc.ReadDXF(Dxf(), true);
        // Merged, the bounds are 300 by 140. That makes 3 columns of 100 and 3 rows of 50 (rows
        // starting at 0, 50 and 100), 9 views in all.
        Assert.Equal(9, sc.GetShootingPositions(100, 50, 0).Item2["ALL"].Length);

        var refused = sc.GetShootingPositions(0, 50, 0);
        Assert.Equal("The view width and height must be above 0", refused.Item1.text);
        // A width of 0 is refused, and the position map comes back empty.
        Assert.Empty(refused.Item2);
    }

    [Fact]
    public void StitchesTheImageManagerAndAFolder()
    {
        Assert.Equal("", sc.AddImage(White(20, 10)).type);
        sc.AddImage(White(30, 15));
        // The two images are placed side by side: 20 + 30 = 50 wide, and as tall as the taller
        // one, 15.
        Assert.Equal(new Size(50, 15), sc.StitchLayer().Item2.Size);

        White(15, 10).Save(Path.Combine(_folder, "b.png"), ImageFormat.Png);
        White(10, 10).Save(Path.Combine(_folder, "a.png"), ImageFormat.Png);
        Dark(10, 10, new Rectangle(0, 0, 10, 10)).Save(Path.Combine(_folder, "c.bmp"), ImageFormat.Bmp);
        Dxf();
        // Only the three images count, not the DXF: 10 + 15 + 10 = 35 px wide. The black c.bmp
        // comes after the other two, at x 25 to 34, so x 30 is black.
        var stitched = sc.StitchFolder(_folder);
        Assert.Equal("", stitched.Item1.type);
        Assert.Single(stitched.Item2);
        Bitmap image = (Bitmap)stitched.Item3;
        Assert.Equal(new Size(35, 10), image.Size);
        Assert.Equal(Color.Black.ToArgb(), image.GetPixel(30, 5).ToArgb());
    }

    [Fact]
    public void StitchingNeedsImages()
    {
        Assert.Equal("The image manager is empty", sc.StitchLayer().Item1.text);
        Assert.Equal("No image in the folder " + _folder, sc.StitchFolder(_folder).Item1.text);
        // A folder that does not exist gives an error.
        Assert.Equal("ERROR", sc.StitchFolder(Path.Combine(_folder, "missing")).Item1.type);
    }

    [Fact]
    public void OneShotDetectionFindsTheDarkRegionsInMm()
    {
        Metrology(2);

        // At 2 px per mm, the 40 x 30 rectangle covers pixels 20 to 59 and 20 to 49. Their means,
        // 39.5 and 34.5, halve to 19.75 and 17.25 mm. The 5 x 5 square is not reported.
        var detection = sc.OneShotDetectionPly(Dark(200, 100, new Rectangle(20, 20, 40, 30), new Rectangle(100, 80, 5, 5)));
        Assert.Equal("", detection.Item1.type);
        Ply ply = Assert.Single(detection.Item2);
        Assert.Equal("ply_0", ply.name);
        Assert.Equal(19.75f, ply.position.x);
        Assert.Equal(17.25f, ply.position.y);
        Assert.Equal(0f, ply.position.angle);
        // (20, 30) lies on the detected rectangle's left edge, which the answer image marks in
        // red.
        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)detection.Item3).GetPixel(20, 30).ToArgb());

        Assert.Equal(new[] { "ply_0" }, sc.GetDetectedPlies().Item2.Select(p => p.name));
    }

    [Fact]
    public void TheReportMatchesTheDxfPliesWithEachLayersDetections()
    {
        sc.ReadDXF(Dxf(), false);
        Metrology(1);
        // At 1 px per mm, the 20 x 20 rectangle from (40, 15) is centred at ((40 + 59) / 2, (15 +
        // 34) / 2) = (49.5, 24.5), near L1_0's (50, 25).
        sc.OneShotDetectionPly(Dark(300, 60, new Rectangle(40, 15, 20, 20)));
        // NewLayer starts layer 1, which gets no detection, so the report has layers 0 and 1.
        Assert.Equal("", sc.NewLayer().type);

        var report = sc.GetReport();
        Assert.Equal("", report.Item1.type);
        Assert.Equal(new[] { 0, 1 }, report.Item2.Select(l => l.id));
        Report_Ply matched = report.Item2[0].plies[0];
        Assert.Equal("L1_0", matched.name);
        // The ply contour holds four corners, each a point with x and y.
        Assert.Equal(new[] { 4, 1, 2 }, new[] { matched.contour.GetLength(0), matched.contour.GetLength(1), matched.contour.GetLength(2) });
        Assert.Equal(new[] { 49.5f, 24.5f }, new[] { matched.matched_ply.position.x, matched.matched_ply.position.y });
        // The centre offset of (0.5, 0.5) gives an error of √0.5 ≈ 0.707 and a score of 1 / (1 +
        // 0.707) ≈ 0.586.
        Assert.Equal(1 / (1 + (float)Math.Sqrt(0.5)), matched.matched_ply.matching_score, 4);
        Assert.Equal(4, matched.matched_ply.contour.GetLength(0));
        Assert.Equal((float)Math.Sqrt(0.5), matched.stat.mean_error, 4);

        // Nothing was detected in layer 1, so L2_2 there scores 0 and its matched contour holds a
        // single element.
        Report_Ply unmatched = report.Item2[1].plies[2];
        Assert.Equal("L2_2", unmatched.name);
        Assert.Equal(0f, unmatched.matched_ply.matching_score);
        Assert.Single(unmatched.matched_ply.contour);
    }

    [Fact]
    public void AcquisitionStitchesItsFramesAndReportsTheirPlies()
    {
        // Without an active metrology, starting is refused. With nothing running, the image answer
        // is grey 127 along with an error.
        Assert.Equal("No active metrology", sc.StartAcquisition().text);
        Assert.Equal("No acquisition runs", sc.StopAcquisition().Item1.text);
        var idle = sc.AcquisitionImage();
        Assert.Equal("No acquisition runs", idle.Item1.text);
        Assert.Equal(Color.FromArgb(127, 127, 127).ToArgb(), ((Bitmap)idle.Item2).GetPixel(0, 0).ToArgb());

        sc.ReadDXF(Dxf(), false);
        Metrology(1);
        // The dark rectangle's centre is (30 + 69) / 2 = 49.5, which matches L1_0 at 1 px per mm.
        sc.AddImage(Dark(100, 50, new Rectangle(30, 10, 40, 30)));
        sc.AddImage(White(100, 50));
        Assert.Equal("", sc.StartAcquisition().type);
        Assert.Equal("", sc.AcquisitionImage().Item1.type);
        Assert.Equal(new Size(100, 50), sc.AcquisitionImage().Item2.Size);

        var stopped = sc.StopAcquisition();
        Assert.Equal("", stopped.Item1.type);
        // Stopping stitches the two 100 x 50 frames side by side into 200 x 50.
        Assert.Equal(new Size(200, 50), stopped.Item3.Size);
        Assert.Equal(49.5f, stopped.Item2[0].plies[0].matched_ply.position.x);
    }

    [Fact]
    public void PliesDetectionImageRequestReachesSmartControl()
    {
        // Only the answer's size and the logged request are checked.
        Assert.Equal(new Size(1, 1), sc.GetPliesDetectionImage().Size);
        Assert.Contains("SC_DOWNLOAD_PLY_DETECTION_IMAGE", Output());
    }
}
