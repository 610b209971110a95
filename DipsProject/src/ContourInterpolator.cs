/*
 * Maps scalar values to colours for contour plots. ContourInterpolatorFactory picks one
 * ContourInterpolator subclass from the options: the custom table when the table method is Custom,
 * and otherwise one of four variants chosen by interpolation method. The base constructor stores
 * the range and asks the subclass for its colour table once. GetColor then handles values outside
 * the range and picks a table entry from the value's fraction of the range. Each subclass except
 * the custom one builds its table with ColorHelper, which blends the minimum and maximum colours
 * either channel by channel in RGB or around the hue wheel in HSL.
 */
using DipsAPI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DipsProject
{
    /// <summary>
    /// Subclasses supply only the colour table; the range, the end colours and the fill flags come
    /// from the constructor and the options.
    /// </summary>
    public abstract class ContourInterpolator : IContourInterpolator
    {
        protected readonly ContourOptions options;
        /// <summary>
        /// Set once in the constructor and never replaced; GetColor indexes it, so its length is
        /// the number of colour bands.
        /// </summary>
        private readonly IList<Color> colors;
        protected double min;
        protected double max;
        /// <summary>
        /// Returned for a value outside the range when the matching fill flag is off.
        /// </summary>
        private Color outOfRangeColor;

        protected ContourInterpolator(ContourOptions options, double rangeMin, double rangeMax, Color outOfRangeColor)
        {
            // Options must be assigned before GetColorTable runs, because every override shown
            // reads options and is called from this base constructor before the subclass
            // constructor body.
            this.options = options;

            // MIN AND MAX MUST BE SET BEFORE calling GetColorTable() AS THE COLOR
            // TABLE MAY DEPEND ON THE MIN/MAX. ORDER MATTERS HERE.
            this.min = rangeMin;
            this.max = rangeMax;
            this.colors = GetColorTable();
            this.outOfRangeColor = outOfRangeColor;
        }

        /// <summary>
        /// Called once, from the base constructor, so an override must not depend on fields that a
        /// subclass constructor sets.
        /// </summary>
        protected abstract List<Color> GetColorTable();
        /// <summary>
        /// Example with min 0, max 10 and a five-entry table: val 3 gives 3/10*5 = 1.5, truncated
        /// to index 1; val 10 gives exactly 5, clamped to the last index 4; val -1 is below the
        /// range and gets MinColor or the out-of-range colour.
        /// </summary>
        public Color GetColor(double val)
        {
            if (val < min)
            {
                if (!options.FillBelowMinimum)
                    return outOfRangeColor;
                else
                    return options.MinColor;
            }
            else if (val > max)
            {
                if (!options.FillAboveMaximum)
                    return outOfRangeColor;
                else
                    return options.MaxColor;
            }

            var range = max - min;
            // The zero-width test comes after the bounds tests, so when min equals max only a
            // value equal to both reaches it, and it gets fully transparent white rather than a
            // division by zero.
            if (min.Equals(max))
                return Color.FromArgb(0, Color.White);
            int index = (int)((val - min) / range * colors.Count);
            // The fraction reaches the table length only when val equals max, the one case that
            // needs this clamp.
            if (index >= colors.Count)
            {
                index = colors.Count - 1;
            }
            return colors[index];
        }
    }

    public class RGBLinearContourInterpolator : ContourInterpolator
    {
        public RGBLinearContourInterpolator(ContourOptions options, double dataMin, double dataMax, Color outOfRangeColor) : base(options, dataMin
            , dataMax, outOfRangeColor)
        {
        }

        protected override List<Color> GetColorTable()
        {
            // With reverse false, index 0 holds MinColor and the last entry MaxColor, which
            // matches GetColor's low-to-high indexing.
            return ColorHelper.interpolateRGB(options.MinColor, options.MaxColor, false, options.Intervals);
        }
    }

    public class HSLObtuseSaturatedInterpolator : ContourInterpolator
    {
        public HSLObtuseSaturatedInterpolator(ContourOptions options, double dataMin, double dataMax, Color outOfRangeColor) : base(options, dataMin, dataMax, outOfRangeColor)
        {
        }

        protected override List<Color> GetColorTable()
        {
            // With saturated true, the intermediate entries get full saturation, and a white end
            // colour has its hue replaced before blending.
            return ColorHelper.interpolateHLS_obtuse(options.MinColor, options.MaxColor, true, false, options.Intervals);
        }
    }

    public class HSLObtuseInterpolator : ContourInterpolator
    {
        public HSLObtuseInterpolator(ContourOptions options, double dataMin, double dataMax, Color outOfRangeColor) : base(options, dataMin, dataMax, outOfRangeColor)
        {
        }

        protected override List<Color> GetColorTable()
        {
            // The obtuse variant goes more than half way round the hue wheel between the two end
            // colours.
            return ColorHelper.interpolateHLS_obtuse(options.MinColor, options.MaxColor, false, false, options.Intervals);
        }
    }

    public class HSLAcuteInterpolator : ContourInterpolator
    {
        public HSLAcuteInterpolator(ContourOptions options, double dataMin, double dataMax, Color outOfRangeColor) : base(options, dataMin, dataMax, outOfRangeColor)
        {
        }

        protected override List<Color> GetColorTable()
        {
            // The acute variant takes the shorter way round the hue wheel.
            return ColorHelper.interpolateHLS_acute(options.MinColor, options.MaxColor, false, false, options.Intervals);
        }
    }

    public class CustomInterpolator : ContourInterpolator
    {
        public CustomInterpolator(ContourOptions options, double dataMin, double dataMax, Color outOfRangeColor) : base(options, dataMin, dataMax, outOfRangeColor)
        {
        }

        protected override List<Color> GetColorTable()
        {
            // The configured list is used as it is, so its length sets the number of bands
            // regardless of Intervals.
            return options.CustomColors;
        }
    }

    public static class ContourInterpolatorFactory
    {
        public static IContourInterpolator BuildInterpolator(ContourOptions contourOptions, double minValue, double maxValue, Color outOfRangeColor = default)
        {
            // A caller that omits the colour gets white; a colour passed explicitly is kept unless
            // it equals default(Color).
            if (outOfRangeColor == default)
            {
                outOfRangeColor = Color.White;
            }
            // The Custom table method takes precedence, and the interpolation method is then
            // ignored.
            if (contourOptions.ContourColorTableMethod == eContourColorTableMethod.Custom)
            {
                return new CustomInterpolator(contourOptions, minValue, maxValue, outOfRangeColor);
            }

            switch (contourOptions.ColorInterpolationMethod)
            {
                case eColorInterpolationMethod.HSLSaturated:
                    return new HSLObtuseSaturatedInterpolator(contourOptions, minValue, maxValue, outOfRangeColor);
                case eColorInterpolationMethod.HSLObtuse:
                    return new HSLObtuseInterpolator(contourOptions, minValue, maxValue, outOfRangeColor);
                case eColorInterpolationMethod.HSLAcute:
                    return new HSLAcuteInterpolator(contourOptions, minValue, maxValue, outOfRangeColor);
                case eColorInterpolationMethod.RGBLinear:
                    return new RGBLinearContourInterpolator(contourOptions, minValue, maxValue, outOfRangeColor);
                default:
                    // Any interpolation method other than the four listed throws.
                    throw new NotImplementedException();
            }
        }
    }

    public static class ColorHelper
    {
        /// <summary>
        /// For numOutColors of 2 or more, returns that many entries: both end colours unchanged,
        /// with numOutColors - 2 opaque blends between them. Each step is 1/numOutColors of the
        /// span, so the last blend stops short of max; red going from 0 to 200 with four colours
        /// gives 0, 50, 100, 200. With 0 or 1 requested, the list still holds both ends.
        /// </summary>
        public static List<System.Drawing.Color> interpolateRGB(System.Drawing.Color min, System.Drawing.Color max, bool reverse, int numOutColors)
        {
            List<System.Drawing.Color> outColors = new List<System.Drawing.Color>(numOutColors);
            List<System.Drawing.Color> inColors = new List<System.Drawing.Color>() { min, max };


            byte r0 = inColors[0].R;
            byte g0 = inColors[0].G;
            byte b0 = inColors[0].B;

            //end point values
            byte r1 = inColors[1].R;
            byte g1 = inColors[1].G;
            byte b1 = inColors[1].B;

            byte r, g, b;

            // The deltas are doubles and are negative when a channel falls from min to max.
            double deltaR = (r1 - r0) / (double)numOutColors;
            double deltaG = (g1 - g0) / (double)numOutColors;
            double deltaB = (b1 - b0) / (double)numOutColors;

            //add color 0
            outColors.Add(inColors[0]);

            for (int i = 1; i < numOutColors - 1; i++)
            {
                // The cast truncates, and since i never exceeds numOutColors - 2, each value stays
                // between the two endpoint channels.
                r = (byte)(r0 + i * deltaR);
                g = (byte)(g0 + i * deltaG);
                b = (byte)(b0 + i * deltaB);
                outColors.Add(System.Drawing.Color.FromArgb(r, g, b));
            }

            //add color 1
            outColors.Add(inColors[1]);

            // Reversing puts max at index 0, so GetColor would then map low values to the max
            // colour.
            if (reverse)
            {
                outColors.Reverse();
            }

            return outColors;
        }

        public static List<System.Drawing.Color> interpolateHLS_acute(System.Drawing.Color min, System.Drawing.Color max, bool saturated, bool reverse, int numOutColors)
        {
            return interpolateHLS(min, max, saturated, true, reverse, numOutColors);
        }

        public static List<System.Drawing.Color> interpolateHLS_obtuse(System.Drawing.Color min, System.Drawing.Color max, bool saturated, bool reverse, int numOutColors)
        {
            return interpolateHLS(min, max, saturated, false, reverse, numOutColors);
        }

        /// <summary>
        /// Converts both ends to HSL and picks a signed hue step that goes the short or the long
        /// way round the wheel. It then steps hue, saturation and lightness linearly. Like
        /// interpolateRGB, it returns the untouched ends plus numOutColors - 2 blends, stepping
        /// 1/numOutColors at a time.
        /// </summary>
        public static List<System.Drawing.Color> interpolateHLS(System.Drawing.Color min, System.Drawing.Color max, bool saturated, bool acute, bool reverse, int numOutColors)
        {
            if (numOutColors <= 0)
            {
                throw new ArgumentException("numOutColors must be greater than 0");
            }

            List<System.Drawing.Color> outColors = new List<System.Drawing.Color>(numOutColors);

            double hsl1_h;
            double hsl1_s;
            double hsl1_l;
            // rgbToHSL returns hue 1 for greys, white included, and hue 0 for black, which is why
            // white gets a substitute hue below.
            rgbToHSL(min, out hsl1_h, out hsl1_s, out hsl1_l);

            //end point values
            double hsl2_h;
            double hsl2_s;
            double hsl2_l;
            rgbToHSL(max, out hsl2_h, out hsl2_s, out hsl2_l);

            if (saturated)
            {
                //if start color is white, we should start hue at -60  (240 = -120 = 1 - (240/360) = 0.333333
                if (min.A == System.Drawing.Color.White.A && min.R == System.Drawing.Color.White.R && min.G == System.Drawing.Color.White.G && min.B == System.Drawing.Color.White.B)
                {
                    hsl1_h = 0.666666666666666666;
                }
                // if end color is white
                if (max.A == System.Drawing.Color.White.A && max.R == System.Drawing.Color.White.R && max.G == System.Drawing.Color.White.G && max.B == System.Drawing.Color.White.B)
                {
                    //360 = 1   ==== 1 - (240/360) = 0.333333
                    hsl2_h = 1 - hsl1_h; // 360 - 240;
                }
            }

            //difference between the two hues
            double dHue = hsl2_h - hsl1_h;

            //save the sign of the difference, we'll need it later (since dHue will always be positive)
            double dHueAbs = Math.Abs(dHue);
            double dHueSignNeg_SignPostive = 1;
            if (dHue < 0)
            {
                dHueSignNeg_SignPostive = -1.0f;
            }
            //if interpolating from high to low, recalculate the hue
            if (hsl1_h > hsl2_h)
            {
                //recalculate the hue
                dHue = (hsl1_h - hsl2_h);
            }

            //calculate the difference we'll use
            if (acute)
            {
                //if rule is for acute angle (acute on colorwheel means with less than 180 degrees in between)
                if (dHueAbs > 0.5f)
                {
                    // Example: min red (hue 0) and max blue (hue 2/3) differ by 0.667, more than
                    // half a turn. The acute rule uses 1 - 0.667 = 0.333 with the sign flipped,
                    // giving -0.333 through magenta. The obtuse rule keeps +0.667, going through
                    // yellow and green.
                    dHue = 1.0f - dHueAbs;
                    dHueSignNeg_SignPostive *= -1.0f; //change the direction of travel to the shorter route
                }
            }
            else
            {
                //else if rule is for obtuse angle (obtuse on colorwheel means with more than 180 degrees in between)
                if (dHueAbs < 0.5f)
                {
                    // When both hues are equal, dHueAbs is 0, so the obtuse rule makes a full
                    // backward turn of -1 through every hue. At exactly 0.5, neither rule changes
                    // the step.
                    dHue = 1.0f - dHueAbs;
                    dHueSignNeg_SignPostive *= -1.0f; //change the direction of travel to the longer route
                }
            }

            //setup the sign to travel
            dHue = dHue * dHueSignNeg_SignPostive;

            double deltaH = dHue / numOutColors;
            // deltaS holds the per-step change in lightness and deltaL the change in saturation;
            // the loop pairs them with l and s in that way.
            double deltaS = (hsl2_l - hsl1_l) / numOutColors;
            double deltaL = (hsl2_s - hsl1_s) / numOutColors;

            //add color 0
            outColors.Add(min);
            double h;
            double l;
            double s;

            //add the intermediate colors
            for (int i = 1; i < numOutColors - 1; i++)
            {
                // A wrapped step can take hue outside [0,1], and the two tests below bring it
                // back: -0.1 becomes 0.9, 1.2 becomes 0.2, and 0.4 goes to 1.4 and back to 0.4. A
                // hue of exactly 0 ends as 1, which hslToRGB folds to 0.
                h = hsl1_h + i * deltaH;

                // normalize
                if (h < 1)
                {
                    h += 1;
                }

                if (h > 1)
                {
                    h -= 1;
                }

                l = hsl1_l + i * deltaS;
                s = hsl1_s + i * deltaL;
                // In saturated mode the blended saturation is ignored and every intermediate
                // colour uses 1.
                outColors.Add(hslToRGB(h, saturated ? 1 : s, l));
            }

            //add color 1
            outColors.Add(max);
            return outColors;
        }

        /// <summary>
        /// Produces hue, saturation and lightness each in 0..1, with hue as a fraction of the
        /// wheel. Black returns early as all zeros. Example, pure red (255,0,0): v 1, m 0, l 0.5, s
        /// = 1/(1+0) = 1. Red is the maximum and green the minimum, so h = 5 + b2 = 6; dividing by
        /// 6 gives 1, which the last test maps to 0.
        /// </summary>
        public static void rgbToHSL(System.Drawing.Color rgb, out double h, out double s, out double l)
        {
            h = double.NaN;
            s = double.NaN;
            l = double.NaN;

            double r = rgb.R / 255.0f;
            double g = rgb.G / 255.0f;
            double b = rgb.B / 255.0f;

            double v;
            double m;
            double vm;
            double r2, g2, b2;

            h = 0;
            s = 0;
            l = 0;
            v = Math.Max(r, g);
            v = Math.Max(v, b);
            m = Math.Min(r, g);
            m = Math.Min(m, b);

            l = (m + v) / 2.0f;
            if (l <= 0.0f)
            {
                h = 0;
                s = 0;
                return;
            }

            vm = v - m;

            // When saturation is 0 (a grey), vm is 0 and the hue formulas below would divide by
            // it, so the else branch returns before them.
            s = vm;
            if (s > 0.0f)
            {
                s /= (l <= 0.5f) ? (v + m) : (2.0f - v - m);
            }
            else
            {
                //doesn't matter as s is 0
                h = 1;
                s = 0;
                return;
            }

            r2 = (v - r) / vm;
            g2 = (v - g) / vm;
            b2 = (v - b) / vm;

            // Each branch yields 0..6 in sextant units. Pure green (0,255,0) takes the middle
            // branch with blue at the minimum, giving 1 + r2 = 2 and a hue of 2/6 = 1/3.
            if (r == v)
            {
                h = (g == m ? 5.0f + b2 : 1.0f - g2);
            }
            else if (g == v)
            {
                h = (b == m ? 1.0f + r2 : 3.0f - b2);
            }
            else
            {
                h = (r == m ? 3.0f + g2 : 5.0f - r2);
            }

            h /= 6;

            if (h == 1) // color white is 1  - for sake of things to work we don't need it to equal 1
            {
                h = 0;
            }
        }

        /// <summary>
        /// The result is always opaque, and channels are truncated rather than rounded to bytes, so
        /// 0.999 becomes 254.
        /// </summary>
        public static System.Drawing.Color hslToRGB(double h, double sl, double l)
        {
            // Hue 1 is folded to 0 so that h * 6 gives a sextant from 0 to 5; a sextant that no
            // case matches leaves all channels at 0.
            if (h == 1)
            {
                h = 0.0f;
            }

            double v;
            double r, g, b;

            r = 0;
            g = 0;
            b = 0;
            // v is the largest channel of the result, taken from lightness and saturation.
            v = (l <= 0.5f) ? (l * (1.0f + sl)) : (l + sl - l * sl);

            if (v <= 0)
            {
                r = g = b = 0;
            }
            else
            {
                double m;
                double sv;
                int sextant;
                double fract, vsf, mid1, mid2;

                // m is the smallest channel; within each sextant, mid1 rises from m towards v and
                // mid2 falls from v towards m. Example: hue 1/3, s 1, l 0.5 gives v 1, m 0,
                // sextant 2 and fraction 0, so r 0, g 1 and b = mid1 = 0, which is pure green.
                m = l + l - v;
                sv = (v - m) / v;
                h *= 6.0f;
                sextant = (int)(h);
                fract = h - sextant;
                vsf = v * sv * fract;
                mid1 = m + vsf;
                mid2 = v - vsf;

                switch (sextant)
                {
                    case 0:
                        r = v;
                        g = mid1;
                        b = m;
                        break;
                    case 1:
                        r = mid2;
                        g = v;
                        b = m;
                        break;
                    case 2:
                        r = m;
                        g = v;
                        b = mid1;
                        break;
                    case 3:
                        r = m;
                        g = mid2;
                        b = v;
                        break;
                    case 4:
                        r = mid1;
                        g = m;
                        b = v;
                        break;
                    case 5:
                        r = v;
                        g = m;
                        b = mid2;
                        break;
                }
            }
            byte rByte = (byte)(r * 255.0f);
            byte gByte = (byte)(g * 255.0f);
            byte bByte = (byte)(b * 255.0f);
            return System.Drawing.Color.FromArgb(rByte, gByte, bByte);
        }
    }
}
