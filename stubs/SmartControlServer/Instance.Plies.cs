// Stand-in for the Smart Control program: DXF plies, layers, ply detection, the report and the camera's
// acquisition. The camera is a device: it shows the image manager's images in turn, or a grey frame.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using Smart_Control.NET_wrapper;

namespace SmartControlServer
{
    class Ply
    {
        public string Name;
        public string Layer;
        public List<PointF> Outline = new List<PointF>();
        public float X, Y, Angle;
    }

    partial class Instance
    {
        List<Ply> _dxf = new List<Ply>();
        List<List<Ply>> _layers = new List<List<Ply>> { new List<Ply>() };
        List<Ply> _detected = new List<Ply>();
        bool _acquiring;
        int _frame;
        readonly List<Bitmap> _frames = new List<Bitmap>();

        // Each LWPOLYLINE is a ply: group 8 its layer, groups 10 and 20 its vertices
        string ReadDxf(Wire wire, bool stacking)
        {
            string[] lines = Encoding.ASCII.GetString(wire.ReadUpload()).Split('\n').Select(line => line.Trim()).ToArray();
            List<Ply> plies = new List<Ply>();
            Ply ply = null;
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                string value = lines[i + 1];
                if (lines[i] == "0")
                {
                    ply = value == "LWPOLYLINE" ? new Ply() : null;
                    if (ply != null)
                        plies.Add(ply);
                }
                else if (ply != null && lines[i] == "8")
                    ply.Layer = value;
                else if (ply != null && lines[i] == "10")
                    ply.Outline.Add(new PointF(float.Parse(value, CultureInfo.InvariantCulture), 0));
                else if (ply != null && lines[i] == "20" && ply.Outline.Count > 0)
                    ply.Outline[ply.Outline.Count - 1] = new PointF(ply.Outline.Last().X, float.Parse(value, CultureInfo.InvariantCulture));
            }
            for (int i = 0; i < plies.Count; i++)
            {
                plies[i].Name = plies[i].Layer + "_" + i;
                plies[i].X = plies[i].Outline.Average(p => p.X);
                plies[i].Y = plies[i].Outline.Average(p => p.Y);
                if (stacking)
                    plies[i].Layer = "ALL";
            }
            if (plies.Count > 0)
                _dxf = plies;
            wire.WriteInt(plies.Count > 0 ? 0 : Fail(Failure.NoDxfPly, "No ply in the DXF"));
            return plies.Count.ToString();
        }

        string ResetDxfManager(Wire wire)
        {
            _dxf = new List<Ply>();
            _scales = new Dictionary<int, float>();
            _metrology = null;
            _layers = new List<List<Ply>> { new List<Ply>() };
            _detected = new List<Ply>();
            wire.WriteInt(0);
            return null;
        }

        string NewLayer(Wire wire)
        {
            _layers.Add(new List<Ply>());
            wire.WriteInt(0);
            return (_layers.Count - 1).ToString();
        }

        // After the client's size request: the number of plies and each ply
        string WritePlies(Wire wire, List<Ply> plies)
        {
            wire.ReadCode();
            wire.WriteInt(plies.Count);
            foreach (Ply ply in plies)
            {
                wire.WriteString(ply.Name);
                wire.WriteFloat(ply.X);
                wire.WriteFloat(ply.Y);
                wire.WriteFloat(ply.Angle);
                wire.WriteFloat(ply.Angle);
            }
            wire.WriteInt(0);
            return plies.Count.ToString();
        }

        static RectangleF Bounds(IEnumerable<Ply> plies)
        {
            PointF[] points = plies.SelectMany(ply => ply.Outline).ToArray();
            float left = points.Min(p => p.X), top = points.Min(p => p.Y);
            return new RectangleF(left, top, points.Max(p => p.X) - left, points.Max(p => p.Y) - top);
        }

        // The outlines of a DXF layer's plies, one px per DXF unit, black on white
        string DxfImage(Wire wire)
        {
            string name = wire.ReadText();
            Ply[] plies = _dxf.Where(ply => name == "ALL" || ply.Layer == name).ToArray();
            Bitmap image = new Bitmap(1, 1);
            if (_dxf.Count == 0)
                wire.WriteInt(Fail(Failure.NoDxf, "No DXF"));
            else if (plies.Length == 0)
                wire.WriteInt(Fail(Failure.UnknownLayer, "No DXF layer " + name));
            else
            {
                RectangleF bounds = Bounds(plies);
                image = new Bitmap((int)bounds.Width + 1, (int)bounds.Height + 1);
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.White);
                    foreach (Ply ply in plies)
                        g.DrawPolygon(Pens.Black, ply.Outline.Select(p => new PointF(p.X - bounds.Left, p.Y - bounds.Top)).ToArray());
                }
                wire.WriteInt(0);
            }
            wire.WriteImage(image);
            return name;
        }

        // For each DXF layer, the centres of a grid of width x height views over its plies' bounding box
        string ShootingPositions(Wire wire)
        {
            int width = wire.ReadInt(), height = wire.ReadInt();
            wire.ReadInt();
            wire.ReadCode();
            bool valid = width > 0 && height > 0;
            var layers = valid ? _dxf.GroupBy(ply => ply.Layer).ToArray() : new IGrouping<string, Ply>[0];
            wire.WriteInt(layers.Length);
            foreach (var layer in layers)
            {
                RectangleF bounds = Bounds(layer);
                int columns = Math.Max(1, (int)Math.Ceiling(bounds.Width / width));
                int rows = Math.Max(1, (int)Math.Ceiling(bounds.Height / height));
                wire.ReadCode();
                wire.WriteInt(columns * rows);
                for (int row = 0; row < rows; row++)
                    for (int column = 0; column < columns; column++)
                    {
                        wire.WriteFloat(bounds.Left + (column + 0.5f) * width);
                        wire.WriteFloat(bounds.Top + (row + 0.5f) * height);
                    }
                wire.WriteString(layer.Key);
            }
            wire.WriteInt(valid ? 0 : Fail(Failure.BadView, "The view width and height must be above 0"));
            return width + " " + height;
        }

        // Each 4-connected region of 100 dark px or more is a ply, in mm, of the last detection and the current
        // layer; answers the image with the regions outlined in red
        Bitmap Detect(Bitmap image, float scale)
        {
            byte[,] grey = Pictures.Grey(image);
            bool[,] seen = new bool[grey.GetLength(0), grey.GetLength(1)];
            List<Ply> plies = new List<Ply>();
            Bitmap outlined = new Bitmap(image);
            using (Graphics g = Graphics.FromImage(outlined))
                foreach (Point start in Pictures.Dark(grey))
                {
                    if (seen[start.Y, start.X])
                        continue;
                    List<Point> region = new List<Point> { start };
                    seen[start.Y, start.X] = true;
                    for (int i = 0; i < region.Count; i++)
                        foreach (Point p in new[] { new Point(region[i].X + 1, region[i].Y), new Point(region[i].X - 1, region[i].Y), new Point(region[i].X, region[i].Y + 1), new Point(region[i].X, region[i].Y - 1) })
                            if (p.X >= 0 && p.Y >= 0 && p.X < image.Width && p.Y < image.Height && !seen[p.Y, p.X] && grey[p.Y, p.X] < 128)
                            {
                                seen[p.Y, p.X] = true;
                                region.Add(p);
                            }
                    if (region.Count < 100)
                        continue;
                    int left = region.Min(p => p.X), top = region.Min(p => p.Y), right = region.Max(p => p.X), bottom = region.Max(p => p.Y);
                    g.DrawRectangle(Pens.Red, left, top, right - left, bottom - top);
                    Ply ply = new Ply { Name = "ply_" + plies.Count, X = (float)region.Average(p => p.X) / scale, Y = (float)region.Average(p => p.Y) / scale, Angle = Pictures.Orientation(region) };
                    ply.Outline.AddRange(new[] { new PointF(left, top), new PointF(right, top), new PointF(right, bottom), new PointF(left, bottom) }.Select(p => new PointF(p.X / scale, p.Y / scale)));
                    plies.Add(ply);
                }
            _detected = plies;
            _layers.Last().AddRange(plies);
            return outlined;
        }

        string OneShotDetection(Wire wire)
        {
            float scale;
            if (!Scale(out scale))
            {
                wire.WriteCode(Codes.SC_ERROR);
                return "without metrology";
            }
            wire.WriteCode(Codes.SC_UPLOAD);
            wire.WriteImage(Detect(wire.ReadImage(), scale));
            return WritePlies(wire, _detected);
        }

        static float[,,] Contour(List<PointF> points)
        {
            float[,,] contour = new float[points.Count, 1, 2];
            for (int i = 0; i < points.Count; i++)
            {
                contour[i, 0, 0] = points[i].X;
                contour[i, 0, 1] = points[i].Y;
            }
            return contour;
        }

        static void WriteArray(Wire wire, float[,,] array)
        {
            wire.WriteInt(array.GetLength(0));
            if (array.Length == 0)
                return;
            wire.WriteInt(array.GetLength(1));
            wire.WriteInt(array.GetLength(2));
            wire.WriteInt(1);
            byte[] bytes = new byte[array.Length * 4];
            Buffer.BlockCopy(array, 0, bytes, 0, bytes.Length);
            wire.WriteData(bytes);
        }

        // A layer per layer: the DXF plies, each matched with the nearest ply detected in that layer; the report itself
        // ends with the error 0
        string WriteReport(Wire wire)
        {
            wire.ReadCode();
            wire.WriteInt(_layers.Count);
            foreach (List<Ply> layer in _layers)
            {
                wire.ReadCode();
                wire.WriteInt(_dxf.Count);
                foreach (Ply ply in _dxf)
                {
                    Func<Ply, float> distanceTo = d => (float)Math.Sqrt(Math.Pow(d.X - ply.X, 2) + Math.Pow(d.Y - ply.Y, 2));
                    Ply match = layer.OrderBy(distanceTo).FirstOrDefault() ?? new Ply();
                    float distance = match.Name == null ? 0 : distanceTo(match);
                    wire.WriteFloat(ply.Angle);
                    WriteArray(wire, new float[,,] { { { match.Angle } } });
                    WriteArray(wire, new float[1, 1, 1]);
                    wire.WriteBool(false);
                    WriteArray(wire, Contour(ply.Outline));
                    wire.WriteFloat(ply.X);
                    wire.WriteFloat(ply.Y);
                    wire.WriteFloat(ply.Angle);
                    wire.WriteString(ply.Name);
                    wire.WriteFloat(match.X);
                    wire.WriteFloat(match.Y);
                    wire.WriteFloat(match.Angle);
                    wire.WriteFloat(match.Name == null ? 0 : 1 / (1 + distance));
                    WriteArray(wire, Contour(match.Outline));
                    for (int i = 0; i < 3; i++)
                        wire.WriteFloat(distance);
                    wire.WriteFloat(0);
                }
            }
            wire.WriteInt(0);
            return _layers.Count.ToString();
        }

        string StartAcquisition(Wire wire)
        {
            float scale;
            int error = !Scale(out scale) ? NoMetrology() : _dxf.Count == 0 ? Fail(Failure.NoDxf, "No DXF") : 0;
            _acquiring = error == 0;
            _frames.Clear();
            wire.WriteInt(error);
            return null;
        }

        // The image manager's images in turn, or a 960 x 720 grey frame at the exposure
        string CurrentImage(Wire wire)
        {
            Bitmap frame = _images.Count > 0 ? _images[_frame++ % _images.Count] : new Bitmap(960, 720);
            if (_images.Count == 0)
                using (Graphics g = Graphics.FromImage(frame))
                    g.Clear(Color.FromArgb((int)(Exposure * 255), (int)(Exposure * 255), (int)(Exposure * 255)));
            if (_acquiring)
                _frames.Add(frame);
            wire.WriteInt(_acquiring ? 0 : NoAcquisition());
            wire.WriteImage(frame);
            return _frames.Count.ToString();
        }

        int NoAcquisition()
        {
            return Fail(Failure.NoAcquisition, "No acquisition runs");
        }

        string StopAcquisition(Wire wire)
        {
            Bitmap stitched = Pictures.SideBySide(_frames);
            int error = _acquiring ? 0 : NoAcquisition();
            float scale;
            if (_acquiring && Scale(out scale))
                Detect(stitched, scale);
            _acquiring = false;
            _frames.Clear();
            wire.WriteInt(error);
            WriteReport(wire);
            wire.WriteImage(stitched);
            return null;
        }
    }
}
