using System.IO;

namespace aqua.Utils.IconEncoder
{
    /// <summary>
    /// BMP file header (14 bytes, little endian): "BM", file size, two reserved words, offset of the pixel data.
    /// </summary>
    public struct BITMAPFILEHEADER
    {
        public ushort bfType;
        public uint bfSize;
        public ushort bfReserved1;
        public ushort bfReserved2;
        public uint bfOffBits;

        public void Populate(BinaryReader br)
        {
            bfType = br.ReadUInt16();
            bfSize = br.ReadUInt32();
            bfReserved1 = br.ReadUInt16();
            bfReserved2 = br.ReadUInt16();
            bfOffBits = br.ReadUInt32();
        }

        public void Save(BinaryWriter bw)
        {
            bw.Write(bfType);
            bw.Write(bfSize);
            bw.Write(bfReserved1);
            bw.Write(bfReserved2);
            bw.Write(bfOffBits);
        }
    }

    /// <summary>
    /// DIB header (40 bytes). In an icon image biHeight is twice the icon height (XOR mask plus AND mask).
    /// </summary>
    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;

        public void Populate(BinaryReader br)
        {
            biSize = br.ReadUInt32();
            biWidth = br.ReadInt32();
            biHeight = br.ReadInt32();
            biPlanes = br.ReadUInt16();
            biBitCount = br.ReadUInt16();
            biCompression = br.ReadUInt32();
            biSizeImage = br.ReadUInt32();
            biXPelsPerMeter = br.ReadInt32();
            biYPelsPerMeter = br.ReadInt32();
            biClrUsed = br.ReadUInt32();
            biClrImportant = br.ReadUInt32();
        }

        public void Save(BinaryWriter bw)
        {
            bw.Write(biSize);
            bw.Write(biWidth);
            bw.Write(biHeight);
            bw.Write(biPlanes);
            bw.Write(biBitCount);
            bw.Write(biCompression);
            bw.Write(biSizeImage);
            bw.Write(biXPelsPerMeter);
            bw.Write(biYPelsPerMeter);
            bw.Write(biClrUsed);
            bw.Write(biClrImportant);
        }
    }

    /// <summary>
    /// One color table entry: blue, green, red, reserved.
    /// </summary>
    public struct RGBQUAD
    {
        public byte rgbBlue;
        public byte rgbGreen;
        public byte rgbRed;
        public byte rgbReserved;

        public void Populate(BinaryReader br)
        {
            rgbBlue = br.ReadByte();
            rgbGreen = br.ReadByte();
            rgbRed = br.ReadByte();
            rgbReserved = br.ReadByte();
        }

        public void Save(BinaryWriter bw)
        {
            bw.Write(rgbBlue);
            bw.Write(rgbGreen);
            bw.Write(rgbRed);
            bw.Write(rgbReserved);
        }
    }

    /// <summary>
    /// Directory entry of an .ico file (16 bytes): size, colors, planes, bit count, byte size and offset of the image.
    /// </summary>
    public struct ICONDIRENTRY
    {
        public byte Width;
        public byte Height;
        public byte ColorCount;
        public byte Reserved;
        public ushort Planes;
        public ushort BitCount;
        public uint BytesInRes;
        public uint ImageOffset;

        public void Populate(BinaryReader br)
        {
            Width = br.ReadByte();
            Height = br.ReadByte();
            ColorCount = br.ReadByte();
            Reserved = br.ReadByte();
            Planes = br.ReadUInt16();
            BitCount = br.ReadUInt16();
            BytesInRes = br.ReadUInt32();
            ImageOffset = br.ReadUInt32();
        }

        public void Save(BinaryWriter bw)
        {
            bw.Write(Width);
            bw.Write(Height);
            bw.Write(ColorCount);
            bw.Write(Reserved);
            bw.Write(Planes);
            bw.Write(BitCount);
            bw.Write(BytesInRes);
            bw.Write(ImageOffset);
        }
    }

    /// <summary>
    /// One image of an .ico file: DIB header, color table, XOR (color) bits and AND (transparency) mask.
    /// Both bitmaps are bottom-up with rows padded to 4 bytes.
    /// </summary>
    public struct ICONIMAGE
    {
        public BITMAPINFOHEADER icHeader;
        public RGBQUAD[] icColors;
        public byte[] icXOR;
        public byte[] icAND;

        public void Populate(BinaryReader br)
        {
            icHeader.Populate(br);
            icColors = new RGBQUAD[GetNumberOfColors()];
            for (var i = 0; i < icColors.Length; i++)
            {
                icColors[i].Populate(br);
            }
            int height = icHeader.biHeight / 2;
            icXOR = br.ReadBytes(RowSize(icHeader.biWidth, icHeader.biBitCount) * height);
            icAND = br.ReadBytes(RowSize(icHeader.biWidth, 1) * height);
        }

        public void Save(BinaryWriter bw)
        {
            icHeader.Save(bw);
            for (var i = 0; i < icColors.Length; i++)
            {
                icColors[i].Save(bw);
            }
            bw.Write(icXOR);
            bw.Write(icAND);
        }

        private uint GetNumberOfColors()
        {
            if (icHeader.biClrUsed > 0)
                return icHeader.biClrUsed;
            return icHeader.biBitCount <= 8 ? (uint)(1 << icHeader.biBitCount) : 0;
        }

        /// <summary>
        /// Bytes of one bitmap row, padded to a multiple of 4.
        /// </summary>
        private static int RowSize(int width, int bitCount)
        {
            return ((width * bitCount + 31) / 32) * 4;
        }
    }
}
