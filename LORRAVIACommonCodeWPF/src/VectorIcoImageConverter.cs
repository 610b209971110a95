using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core.Native;
using LORRAVIA.CommonCode.Themes;

namespace LORRAVIA.CommonCode_WPF
{
    /// <summary>
    /// General converter between an ICO key and its associated Image.
    /// Pass the icon name into the Convert method as param. 
    /// If the ICO does not have the requested size, it resorts to the smallest
    /// </summary>
    public class VectorIcoImageConverter : IValueConverter
    {
        private static string SVG_EXT = "svg";
        private static double DEFAULT_SIZE = 24.0;
        #region Implementation of IValueConverter

        /// <summary>
        /// Convert the size into an Image.
        /// </summary>
        /// <param name="value">Required as the size of the image</param>
        /// <param name="targetType">Ignored (assumed ImageSource)</param>
        /// <param name="parameter">Required and must be of type string</param>
        /// <param name="culture">Ignored</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object stackLookupResult;
            // A string value is the icon name and the parameter is its size. Otherwise the
            // parameter serves as both, so a numeric name cannot be parsed and falls back to the
            // default size.
            string imageString = value is string ? value as string : parameter as string;
            string size = parameter as string;
            if (imageString != null)
            {
                var dblSize = DEFAULT_SIZE;
                // TryParse writes 0 on failure, so this 0 check also restores the default. For
                // example, "abc" gives 0 and then 24.
                double.TryParse(size, out dblSize);
                if (dblSize == 0.0)
                {
                    dblSize = DEFAULT_SIZE;
                }
                string format = null;

                // A theme entry for the name wins. Otherwise the name is lower-cased and
                // space-escaped, then used as a pack path such as "/Icons/My Icon.ico", which
                // becomes "/icons/my%20icon.ico".
                if(ThemeControl.currentTheme?.GetControlLookupProvider(ThemedControlType.Icon)?.lookup.TryGetValue(imageString, out stackLookupResult) == true)
                {
                    format = stackLookupResult as string;
                }

                format ??= FormatStringForDictionary(imageString);
                
                // Any path ending in "svg" goes to the DevExpress SVG renderer and ignores size. A
                // bad URI falls through to null.
                if(format != null && format.EndsWith(SVG_EXT))
                {
                    try
                    {
                        var uriSource = new Uri(string.Format("pack://application:,,,{0}", format));
                        return WpfSvgRenderer.CreateImageSource(uriSource, null, null, null, null, null, true, true);
                    }
                    catch (UriFormatException) { }
                }
                else
                {
                    if (string.IsNullOrEmpty(format)) return null;
                    try
                    {
                        // Decoder errors, such as a missing resource, yield null so the binding
                        // shows no image.
                        return GetImageSourceFromDecoder(getBitmapDecoder(imageString, format), dblSize);
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }
            }
            return null;
        }
        private ImageSource GetImageSourceFromDecoder(BitmapDecoder decoder, double size)
        {
            if (decoder != null)
            {
                BitmapFrame result = null;

                // Prefers the frame whose width equals the size exactly. Otherwise it takes the
                // narrowest frame, so a 20 request from 16/32/48 frames gives 16.
                if (decoder.Frames.Any(f => f.Width == size))
                    result = decoder.Frames.First(f => f.Width == size);

                if (result == null)
                    result = decoder.Frames.OrderBy(f => f.Width).First();

                return result;
                
            }

            return null;
        }
        private static string FormatStringForDictionary(string imageFile)
        {
            //All binding URI's in WPF must have escaped characters.
            //Spaces are not allowed so we must encode them
            return imageFile?.ToLower()?.Replace(" ", "%20");
        }
        private BitmapDecoder getBitmapDecoder(string imageString, string? key)
        {
            if (key == null) return null;
            // OnLoad reads the whole stream now, so the decoder does not hold the resource open.
            return BitmapDecoder.Create(
                                    new Uri("pack://application:,,," + key),
                                    BitmapCreateOptions.None,
                                    BitmapCacheOption.OnLoad);
        }
        /// <summary>
        /// Convert the size back into an Image.
        /// </summary>
        /// <param name="value">The image that we need to convert back into an icon size.</param>
        /// <param name="targetType">Ignored</param>
        /// <param name="parameter">Ignored</param>
        /// <param name="culture">Ignored</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
