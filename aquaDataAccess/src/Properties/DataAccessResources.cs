using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace aqua.DataAccess.Properties
{
    /// <summary>
    /// Resources of the data access layer.
    /// </summary>
    public static class DataAccessResources
    {
        private static readonly Lazy<byte[]> _Nobody = new Lazy<byte[]>(CreateNobodyPicture);

        /// <summary>
        /// The default user picture (PNG, 96 x 96): a grey head-and-shoulders silhouette on a
        /// light background, served for users without a photo of their own.
        /// </summary>
        public static byte[] Nobody
        {
            get { return (byte[])_Nobody.Value.Clone(); }
        }

        private static byte[] CreateNobodyPicture()
        {
            const int size = 96;
            using (var bitmap = new Bitmap(size, size, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                using (var background = new SolidBrush(Color.FromArgb(0xE6, 0xE6, 0xE6)))
                using (var figure = new SolidBrush(Color.FromArgb(0xA0, 0xA0, 0xA0)))
                {
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.FillRectangle(background, 0, 0, size, size);
                    graphics.FillEllipse(figure, 30, 14, 36, 36);
                    graphics.FillEllipse(figure, 14, 56, 68, 64);
                }
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }
    }
}
