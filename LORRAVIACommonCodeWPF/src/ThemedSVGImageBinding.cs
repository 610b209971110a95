/*
 * A XAML markup extension that produces an image for the icon name given to its constructor. The
 * name is first looked up in the current theme's icon table, falling back to the name itself. The
 * resulting path then selects either a vector route or a bitmap route, and any route that fails
 * yields null instead of an image.
 */
using DevExpress.Xpf.Core.Native;
using LORRAVIA.CommonCode.Themes;
using System;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace LORRAVIA.CommonCode_WPF
{
    public class ThemedSVGImageBinding : MarkupExtension
    {
        /// <summary>
        /// Size affects only bitmap images, where it picks the frame to show; SVG images ignore it.
        /// </summary>
        public double Size { get; set; } = 24.0;
        private static string SVG_EXT = "svg";

        private readonly string svgName;

        public ThemedSVGImageBinding(string svgName)
        {
            this.svgName = svgName;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            object themeLookupResult;
            string format = null;
            if (ThemeControl.currentTheme?.GetControlLookupProvider(ThemedControlType.Icon)?.lookup.TryGetValue(svgName, out themeLookupResult) == true)
            {
                format = themeLookupResult as string;
            }

            // In the fallback, "My Icon.png" becomes "my%20icon.png"; a theme entry that is not a
            // string also falls back this way.
            format ??= FormatStringForDictionary(svgName);

            // The test checks the end of the text and is case-sensitive, so "ICON.SVG" takes the
            // bitmap route.
            if (format != null && format.EndsWith(SVG_EXT))
            {
                try
                {
                    // The path is appended directly after the pack prefix, with no separator
                    // added.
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
                    return GetImageSourceFromDecoder(getBitmapDecoder(svgName, format), Size);
                }
                catch (Exception ex)
                {

                }
            }
            return null;
        }

        private System.Windows.Media.ImageSource GetImageSourceFromDecoder(BitmapDecoder decoder, double size)
        {
            if (decoder != null)
            {
                BitmapFrame result = null;

                // An exact width match wins; otherwise the narrowest frame is used, so frames of
                // 16, 32 and 48 with Size 24 give 16. A decoder with no frames throws, and the
                // caller's catch turns that into null.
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
            return BitmapDecoder.Create(
                                    new Uri("pack://application:,,," + key),
                                    BitmapCreateOptions.None,
                                    BitmapCacheOption.OnLoad);
        }
    }
}
