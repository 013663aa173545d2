// Stand-in for the outside FluxJpeg library: the image, encoder and decoder members that
// Game1 calls, handing the JPEG work on to BitMiracle.LibJpeg.NET.
using System.IO;
using BitMiracle.LibJpeg;

namespace FluxJpeg.Core
{
    public enum ColorSpace { Gray, RGB }

    public struct ColorModel
    {
        public ColorSpace colorspace;
    }

    /// <summary>One [x, y] plane per channel.</summary>
    public class Image
    {
        public Image(ColorModel model, byte[][,] raster)
        {
            ColorModel = model;
            Raster = raster;
        }

        public ColorModel ColorModel { get; private set; }
        public byte[][,] Raster { get; private set; }
        public int Width { get { return Raster[0].GetLength(0); } }
        public int Height { get { return Raster[0].GetLength(1); } }

        /// <summary>Only gray to RGB is needed: the gray plane is repeated.</summary>
        public void ChangeColorSpace(ColorSpace colorspace)
        {
            // Only gray to RGB changes the planes here, and the three planes are the same array.
            // Any other pair only relabels the model, unlike FluxJpeg, which converts the pixel
            // data.
            if (ColorModel.colorspace == ColorSpace.Gray && colorspace == ColorSpace.RGB)
            {
                Raster = new byte[][,] { Raster[0], Raster[0], Raster[0] };
            }
            ColorModel = new ColorModel { colorspace = colorspace };
        }
    }
}

namespace FluxJpeg.Core.Encoder
{
    public class JpegEncoder
    {
        private readonly Image mImage;
        private readonly int mQuality;
        private readonly Stream mStream;

        public JpegEncoder(Image image, int quality, Stream outStream)
        {
            mImage = image;
            mQuality = quality;
            mStream = outStream;
        }

        public void Encode()
        {
            int w = mImage.Width, h = mImage.Height, channels = mImage.Raster.Length;
            SampleRow[] rows = new SampleRow[h];
            for (int y = 0; y < h; y++)
            {
                byte[] row = new byte[w * channels];
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < channels; c++)
                        row[x * channels + c] = mImage.Raster[c][x, y];
                rows[y] = new SampleRow(row, w, 8, (byte)channels);
            }
            Colorspace space = channels == 1 ? Colorspace.Grayscale : Colorspace.RGB;
            using (JpegImage jpeg = new JpegImage(rows, space))
            {
                jpeg.WriteJpeg(mStream, new CompressionParameters { Quality = mQuality });
            }
        }
    }
}

namespace FluxJpeg.Core.Decoder
{
    public class DecodedJpeg
    {
        public DecodedJpeg(Image image) { Image = image; }
        public Image Image { get; private set; }
    }

    public class JpegDecoder
    {
        private readonly Stream mStream;

        public JpegDecoder(Stream input) { mStream = input; }

        public DecodedJpeg Decode()
        {
            using (JpegImage jpeg = new JpegImage(mStream))
            {
                int w = jpeg.Width, h = jpeg.Height, channels = jpeg.ComponentsPerSample;
                byte[][,] raster = new byte[channels][,];
                for (int c = 0; c < channels; c++) raster[c] = new byte[w, h];
                for (int y = 0; y < h; y++)
                {
                    byte[] row = jpeg.GetRow(y).ToBytes();
                    for (int x = 0; x < w; x++)
                        for (int c = 0; c < channels; c++)
                            raster[c][x, y] = row[x * channels + c];
                }
                ColorSpace space = channels == 1 ? ColorSpace.Gray : ColorSpace.RGB;
                return new DecodedJpeg(new Image(new ColorModel { colorspace = space }, raster));
            }
        }
    }
}
