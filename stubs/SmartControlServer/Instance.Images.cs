// Stand-in for the Smart Control program: fibre orientation, FOD, gaps and edges, normalisation and the
// image manager, computed plainly from the images sent.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Smart_Control.NET_wrapper;

namespace SmartControlServer
{
    partial class Instance
    {
        byte[,] _fodReference;
        byte[,] _gapReference;
        readonly List<Bitmap> _images = new List<Bitmap>();

        // SC_FIBORI and SC_FIBORIFOD: name, disc and image
        float DiscOrientation(Wire wire, out Bitmap image, out int cx, out int cy, out int radius)
        {
            wire.ReadText();
            cx = wire.ReadInt();
            cy = wire.ReadInt();
            radius = wire.ReadInt();
            image = wire.ReadImage();
            int x0 = cx, y0 = cy, r = radius;
            return Pictures.Orientation(Pictures.Dark(Pictures.Grey(image)).Where(p => (p.X - x0) * (p.X - x0) + (p.Y - y0) * (p.Y - y0) <= r * r));
        }

        string FiberOrientation(Wire wire)
        {
            Bitmap image;
            int cx, cy, radius;
            float angle = DiscOrientation(wire, out image, out cx, out cy, out radius);
            wire.WriteInt(0);
            wire.WriteFloat(angle);
            wire.WriteImage(Pictures.WithLine(image, cx, cy, radius, angle));
            return angle.ToString();
        }

        string LocalFiberOrientation(Wire wire)
        {
            Bitmap image = wire.ReadImage();
            float angle = Pictures.Orientation(Pictures.Dark(Pictures.Grey(image)));
            wire.WriteInt(0);
            wire.WriteFloat(angle);
            wire.WriteImage(Pictures.WithLine(image, image.Width / 2f, image.Height / 2f, Math.Max(image.Width, image.Height), angle));
            return angle.ToString();
        }

        string FiberOrientationAndFod(Wire wire)
        {
            Bitmap image;
            int cx, cy, radius;
            float angle = DiscOrientation(wire, out image, out cx, out cy, out radius);
            bool fod;
            wire.WriteInt(Fod(image, out fod, out _));
            wire.WriteFloat(angle);
            wire.WriteBool(fod);
            return angle + " " + fod;
        }

        string Reference(Wire wire, ref byte[,] reference)
        {
            string name = wire.ReadText();
            reference = Pictures.Grey(wire.ReadImage());
            wire.WriteInt(0);
            return name;
        }

        // FOD where a grey level differs from the reference's by more than 64; the difference image
        int Fod(Bitmap image, out bool fod, out Bitmap difference)
        {
            fod = false;
            difference = image;
            if (_fodReference == null)
                return Fail(Failure.NoFodReference, "No FOD reference");
            byte[,] grey = Pictures.Grey(image);
            if (grey.GetLength(0) != _fodReference.GetLength(0) || grey.GetLength(1) != _fodReference.GetLength(1))
                return Fail(Failure.SizesDiffer, "The image and the FOD reference differ in size");
            for (int y = 0; y < grey.GetLength(0); y++)
                for (int x = 0; x < grey.GetLength(1); x++)
                {
                    grey[y, x] = (byte)Math.Abs(grey[y, x] - _fodReference[y, x]);
                    fod |= grey[y, x] > 64;
                }
            difference = Pictures.FromGrey(grey);
            return 0;
        }

        string DetectFod(Wire wire)
        {
            string name = wire.ReadText();
            bool fod;
            Bitmap difference;
            wire.WriteInt(Fod(wire.ReadImage(), out fod, out difference));
            wire.WriteInt(fod ? 1 : 0);
            wire.WriteImage(difference);
            return name + " " + fod;
        }

        // SC_MEASURE_GAP and SC_MEASURE_EDGES: name and four images
        Bitmap[] ReadFour(Wire wire)
        {
            wire.ReadText();
            return Enumerable.Range(0, 4).Select(i => wire.ReadImage()).ToArray();
        }

        static byte[] Bytes(float[] values)
        {
            byte[] bytes = new byte[values.Length * 4];
            Buffer.BlockCopy(values, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        int GapReferenceError()
        {
            return _gapReference == null ? Fail(Failure.NoGapReference, "No gap reference") : 0;
        }

        // Per image, the columns whose mean grey is below half the reference's mean grey, in mm under a metrology
        string MeasureGap(Wire wire)
        {
            Bitmap[] images = ReadFour(wire);
            float[] gaps = new float[images.Length];
            Bitmap marked = new Bitmap(images[0]);
            int error = GapReferenceError();
            if (error == 0)
            {
                float scale;
                bool mm = Scale(out scale);
                double threshold = _gapReference.Cast<byte>().Average(g => g) / 2;
                for (int i = 0; i < images.Length; i++)
                {
                    byte[,] grey = Pictures.Grey(images[i]);
                    for (int x = 0; x < grey.GetLength(1); x++)
                        if (Enumerable.Range(0, grey.GetLength(0)).Average(y => grey[y, x]) < threshold)
                        {
                            gaps[i]++;
                            if (i == 0)
                                for (int y = 0; y < marked.Height; y++)
                                    marked.SetPixel(x, y, Color.Red);
                        }
                    if (mm)
                        gaps[i] /= scale;
                }
            }
            wire.WriteInt(error);
            wire.WriteData(Bytes(gaps));
            wire.WriteImage(marked);
            return string.Join(" ", gaps);
        }

        // The column of the largest grey step along the middle row
        static int Edge(byte[,] grey)
        {
            int y = grey.GetLength(0) / 2, edge = 0, largest = -1;
            for (int x = 1; x < grey.GetLength(1); x++)
            {
                int step = Math.Abs(grey[y, x] - grey[y, x - 1]);
                if (step > largest)
                {
                    largest = step;
                    edge = x;
                }
            }
            return edge;
        }

        string MeasureEdges(Wire wire)
        {
            Bitmap[] images = ReadFour(wire);
            float[] withReference = new float[images.Length], withoutReference = new float[images.Length];
            int error = GapReferenceError();
            if (error == 0)
                for (int i = 0; i < images.Length; i++)
                {
                    withoutReference[i] = Edge(Pictures.Grey(images[i]));
                    withReference[i] = withoutReference[i] - Edge(_gapReference);
                }
            wire.WriteInt(error);
            wire.WriteData(Bytes(withReference));
            wire.WriteData(Bytes(withoutReference));
            return string.Join(" ", withoutReference);
        }

        // The image centred on a black square
        string Normalize(Wire wire)
        {
            Bitmap image = wire.ReadImage();
            int side = Math.Max(image.Width, image.Height);
            Bitmap square = new Bitmap(side, side);
            using (Graphics g = Graphics.FromImage(square))
            {
                g.Clear(Color.Black);
                g.DrawImage(image, (side - image.Width) / 2, (side - image.Height) / 2, image.Width, image.Height);
            }
            wire.WriteInt(0);
            wire.WriteImage(square);
            return side.ToString();
        }

        string AddImage(Wire wire)
        {
            _images.Add(wire.ReadImage());
            wire.WriteInt(0);
            return _images.Count.ToString();
        }

        string StitchLayer(Wire wire)
        {
            wire.WriteInt(_images.Count == 0 ? Fail(Failure.NoImages, "The image manager is empty") : 0);
            wire.WriteImage(Pictures.SideBySide(_images));
            return _images.Count.ToString();
        }

        static readonly string[] ImageFiles = { ".png", ".bmp", ".jpg", ".jpeg", ".gif", ".tif", ".tiff" };

        // The image files of the folder, sorted by name, side by side
        string StitchFolder(Wire wire)
        {
            string path = wire.ReadText();
            List<Bitmap> images = new List<Bitmap>();
            if (Directory.Exists(path))
                foreach (string file in Directory.GetFiles(path).Where(f => ImageFiles.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal))
                    using (Bitmap image = new Bitmap(file))
                        images.Add(new Bitmap(image));
            int error = images.Count == 0 ? Fail(Failure.NoFolderImages, "No image in the folder " + path) : 0;
            wire.WriteInt(error);
            WriteReport(wire);
            wire.WriteImage(Pictures.SideBySide(images));
            return path;
        }
    }
}
