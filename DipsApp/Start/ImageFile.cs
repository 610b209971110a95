using System.IO;
using SkiaSharp;

namespace DipsApp;

/// <summary>
/// Writes an image that a view drew (a PNG stream) to the file the export-image command names,
/// in the format of the file's extension: PNG as drawn, JPEG and BMP encoded from its pixels.
/// </summary>
public static class ImageFile
{
   /// <summary>Returns false, writing nothing, for a format that cannot be written here (GIF).</summary>
   public static bool Write(Stream image, string path)
   {
      string extension = Path.GetExtension(path).ToLowerInvariant();
      if (extension is ".png")
      {
         using var file = File.Create(path);
         image.CopyTo(file);
         return true;
      }
      if (extension is not (".jpg" or ".jpeg" or ".bmp"))
         return false;

      using var bitmap = SKBitmap.Decode(image);
      if (bitmap == null)
         return false;
      if (extension is ".bmp")
      {
         File.WriteAllBytes(path, Bmp(bitmap));
         return true;
      }
      using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 95);
      using (var file = File.Create(path))
         data.SaveTo(file);
      return true;
   }

   /// <summary>A 24-bit BMP: the 54-byte header, then the rows bottom up, each padded to 4 bytes.</summary>
   private static byte[] Bmp(SKBitmap bitmap)
   {
      int stride = (bitmap.Width * 3 + 3) & ~3;
      int size = 54 + stride * bitmap.Height;
      var bytes = new byte[size];
      using var w = new BinaryWriter(new MemoryStream(bytes));
      w.Write((byte)'B'); w.Write((byte)'M'); w.Write(size); w.Write(0); w.Write(54);
      w.Write(40); w.Write(bitmap.Width); w.Write(bitmap.Height); w.Write((short)1); w.Write((short)24);
      w.Write(0); w.Write(stride * bitmap.Height); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
      for (int y = bitmap.Height - 1; y >= 0; y--)
      {
         w.Seek(54 + stride * (bitmap.Height - 1 - y), SeekOrigin.Begin);
         for (int x = 0; x < bitmap.Width; x++)
         {
            // Transparent pixels are written over white.
            SKColor c = bitmap.GetPixel(x, y);
            int a = c.Alpha;
            w.Write((byte)((c.Blue * a + 255 * (255 - a)) / 255));
            w.Write((byte)((c.Green * a + 255 * (255 - a)) / 255));
            w.Write((byte)((c.Red * a + 255 * (255 - a)) / 255));
         }
      }
      return bytes;
   }
}
