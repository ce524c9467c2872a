// Stand-in for the Smart Control program: the few image computations its answers are made of.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;

namespace SmartControlServer
{
    static class Pictures
    {
        // Grey levels, [y, x]
        public static byte[,] Grey(Bitmap image)
        {
            BitmapData data = image.LockBits(new Rectangle(Point.Empty, image.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            byte[] bgra = new byte[data.Stride * image.Height];
            Marshal.Copy(data.Scan0, bgra, 0, bgra.Length);
            image.UnlockBits(data);
            byte[,] grey = new byte[image.Height, image.Width];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = y * data.Stride + x * 4;
                    grey[y, x] = (byte)((bgra[i] + bgra[i + 1] + bgra[i + 2]) / 3);
                }
            return grey;
        }

        public static Bitmap FromGrey(byte[,] grey)
        {
            Bitmap image = new Bitmap(grey.GetLength(1), grey.GetLength(0));
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    image.SetPixel(x, y, Color.FromArgb(grey[y, x], grey[y, x], grey[y, x]));
            return image;
        }

        public static IEnumerable<Point> Dark(byte[,] grey)
        {
            for (int y = 0; y < grey.GetLength(0); y++)
                for (int x = 0; x < grey.GetLength(1); x++)
                    if (grey[y, x] < 128)
                        yield return new Point(x, y);
        }

        // The principal axis of the points, from their second-order moments, in degrees; 0 without points
        public static float Orientation(IEnumerable<Point> points)
        {
            double n = 0, sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
            foreach (Point p in points)
            {
                n++;
                sx += p.X;
                sy += p.Y;
                sxx += (double)p.X * p.X;
                syy += (double)p.Y * p.Y;
                sxy += (double)p.X * p.Y;
            }
            if (n == 0)
                return 0;
            double mx = sx / n, my = sy / n;
            return (float)(0.5 * Math.Atan2(2 * (sxy / n - mx * my), sxx / n - mx * mx - (syy / n - my * my)) * 180 / Math.PI);
        }

        // A copy of the image with a red line through (cx, cy) at the angle
        public static Bitmap WithLine(Bitmap image, float cx, float cy, float radius, float angle)
        {
            Bitmap copy = new Bitmap(image);
            double a = angle * Math.PI / 180;
            float dx = (float)(radius * Math.Cos(a)), dy = (float)(radius * Math.Sin(a));
            using (Graphics g = Graphics.FromImage(copy))
                g.DrawLine(Pens.Red, cx - dx, cy - dy, cx + dx, cy + dy);
            return copy;
        }

        // The images side by side on white; 1 x 1 white without images
        public static Bitmap SideBySide(IList<Bitmap> images)
        {
            Bitmap result = new Bitmap(Math.Max(1, images.Sum(i => i.Width)), Math.Max(1, images.Select(i => i.Height).DefaultIfEmpty(1).Max()));
            using (Graphics g = Graphics.FromImage(result))
            {
                g.Clear(Color.White);
                int x = 0;
                foreach (Bitmap image in images)
                {
                    g.DrawImage(image, x, 0, image.Width, image.Height);
                    x += image.Width;
                }
            }
            return result;
        }
    }
}
