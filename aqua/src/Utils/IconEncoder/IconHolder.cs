/*
 * Reads and writes ICO and BMP files as raw header structs, so a program can change their fields
 * and turn the result back into a System.Drawing icon. Each holder wraps the stream in a
 * BinaryReader and lets each struct fill itself in file order, then reads the pixel data. Saving
 * walks the same structs in the same order with a BinaryWriter. IconHolder can also rebuild its
 * bytes in memory and pass them to Icon. Open and Save close the stream they are given, because
 * disposing the reader or writer closes it.
 */
using System.Drawing;
using System.IO;

namespace aqua.Utils.IconEncoder
{ 
    public class BitmapHolder
    {
        public BITMAPFILEHEADER fileHeader;
        public BITMAPINFO info;
        public byte[] imageData;

        public void Open(string filename)
        {
            Open((Stream)File.OpenRead(filename));
        }

        public void Open(Stream stream)
        {
            using (var br = new BinaryReader(stream))
            {
                fileHeader.Populate(br);
                info.Populate(br);
                // The BMP format allows biSizeImage to be 0 for uncompressed images. In that case
                // the rest of the stream is taken as pixel data, which needs a stream that reports
                // Length and Position.
                if (info.infoHeader.biSizeImage > 0)
                    imageData = br.ReadBytes((int)info.infoHeader.biSizeImage);
                else
                    imageData = br.ReadBytes((int)(br.BaseStream.Length - br.BaseStream.Position));
            }
        }

        public void Save(string filename)
        {
            Save((Stream)File.Create(filename));
        }

        public void Save(Stream stream)
        {
            using (var bw = new BinaryWriter(stream))
            {
                fileHeader.Save(bw);
                info.Save(bw);
                bw.Write(imageData);
            }
        }
    }

    public class IconHolder
    {
        public ICONDIR iconDirectory;
        public ICONIMAGE[] iconImages;
        
        /// <summary>
        /// The icon starts with one image: Reserved is 0 and a resource type of 1 marks an icon in
        /// the ICO header. The single image slot stays unset until it is filled.
        /// </summary>
        public IconHolder()
        {
            iconDirectory.Reserved = 0;
            iconDirectory.ResourceType = 1;
            iconDirectory.EntryCount = 1;
            iconImages = new ICONIMAGE[1];
        }

        public void Open(string filename)
        {
            Open((Stream)File.OpenRead(filename));
        }

        public void Open(Stream stream)
        {
            using (var br = new BinaryReader(stream))
            {
                iconDirectory.Populate(br);
                // Each image is read by seeking to the ImageOffset of its directory entry, so the
                // stream must be seekable. Image i always belongs to entry i.
                iconImages = new ICONIMAGE[iconDirectory.EntryCount];
                for (var i = 0; i < iconImages.Length; i++)
                {
                    br.BaseStream.Seek((int)iconDirectory.Entries[i].ImageOffset, SeekOrigin.Begin);
                    iconImages[i] = new ICONIMAGE();
                    iconImages[i].Populate(br);
                }
            }
        }

        public void Save(string filename)
        {
            using (var bw = new BinaryWriter(File.Create(filename)))
            {
                Save(bw);
            }
        }

        /// <summary>
        /// Writes the directory, then the images one after another. No offset is recomputed, so
        /// each entry's stored ImageOffset must already match where its image lands in this layout.
        /// </summary>
        public void Save(BinaryWriter bw)
        {
            iconDirectory.Save(bw);
            for (var i = 0; i < iconImages.Length; i++)
            {
                iconImages[i].Save(bw);
            }
        }

        public Icon ToIcon()
        {
            Icon icon;
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                Save(bw);
                // After writing, the position sits at the end of the data. Rewinding lets Icon
                // read from the header.
                bw.BaseStream.Position = 0;
                icon = new Icon(bw.BaseStream);
            }

            return icon;
        }
    }

    public struct ICONDIR
    {
        public ushort Reserved;
        public ushort ResourceType;
        public ushort EntryCount;
        public ICONDIRENTRY[] Entries;

        public void Save(BinaryWriter bw)
        {
            bw.Write(Reserved);
            bw.Write(ResourceType);
            bw.Write(EntryCount);
            for (var i = 0; i < Entries.Length; i++)
            {
                Entries[i].Save(bw);
            }
        }

        public void Populate(BinaryReader br)
        {
            Reserved = br.ReadUInt16();
            ResourceType = br.ReadUInt16();
            EntryCount = br.ReadUInt16();
            // The entry count read from the file sets how many directory entries follow. For
            // example, a count of 3 reads three entries right after the three header fields.
            Entries = new ICONDIRENTRY[EntryCount];
            for (var i = 0; i < Entries.Length; i++)
            {
                Entries[i].Populate(br);
            }
        }
    }

    public struct BITMAPINFO
    {
        public BITMAPINFOHEADER infoHeader;
        public RGBQUAD[] colorMap;

        public void Populate(BinaryReader br)
        {
            infoHeader.Populate(br);
            // The palette comes right after the info header. Its length comes from
            // getNumberOfColors, and it may have no entries.
            colorMap = new RGBQUAD[getNumberOfColors()];
            for (var i = 0; i < colorMap.Length; i++)
            {
                colorMap[i].Populate(br);
            }
        }

        public void Save(BinaryWriter bw)
        {
            infoHeader.Save(bw);
            for (var i = 0; i < colorMap.Length; i++)
            {
                colorMap[i].Save(bw);
            }
        }

        /// <summary>
        /// Returns the palette size. A nonzero biClrUsed wins; otherwise the size is 2 to the power
        /// of the bit count. For example, 4 bits with biClrUsed 0 gives 16, biClrUsed 5 gives 5,
        /// and 24 bits gives 0, meaning no palette.
        /// </summary>
        private uint getNumberOfColors()
        {
            if (infoHeader.biClrUsed > 0)
                return infoHeader.biClrUsed;

            switch (infoHeader.biBitCount)
            {
                case 1:
                    return 2;
                case 4:
                    return 16;
                case 8:
                    return 256;
                default:
                    return 0;
            }
        }
    }
}
