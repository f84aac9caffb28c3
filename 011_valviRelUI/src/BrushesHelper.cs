/*
 * Central palette of WPF brushes: colours are parsed from hex strings or RGB values into
 * SolidColorBrush objects once, when the static class first initialises, and exposed as shared
 * static properties. Six ColourBucket palettes each hold seven brushes keyed by the Intensity
 * enum, and GetIntensity picks one at run time. The Greyscale set is reached through the single
 * GreyScale instance. Several named brushes such as PrimaryBlue or Red25 are the same objects as
 * bucket entries, not copies. WithAlpha and the private alpha helpers build new translucent
 * brushes without touching the source colour.
 */
using System.Windows.Media;
using Serilog;

namespace valviRel.UI
{
    public static class BrushesHelper
    {
        /// <summary>
        /// Each Greyscale instance builds its own eight brushes when constructed; the static
        /// GreyScale property holds the one instance the rest of the class hands out.
        /// </summary>
        public class Greyscale
        {
            public SolidColorBrush Night { get; } = _FromHex("#191C4D");
            public SolidColorBrush Zinc { get; } = _FromHex("#363863");
            public SolidColorBrush Metal { get; } = _FromHex("#44487E");
            public SolidColorBrush Stone { get; } = _FromHex("#A9ABC6");
            public SolidColorBrush Silver { get; } = _FromHex("#E0E1EB");
            public SolidColorBrush Dishwater { get; } = _FromHex("#EAEAF0");
            public SolidColorBrush Cloud { get; } = _FromHex("#F2F2F5");
            public SolidColorBrush White { get; } = _FromHex("#FFFFFF");
        }

        /// <summary>
        /// Builds a new brush from the base brush's colour with its alpha replaced, so the base
        /// brush keeps its opacity; for example, GreyScale.White.WithAlpha(0.5f) gives a
        /// half-transparent white and leaves GreyScale.White unchanged.
        /// </summary>
        public static SolidColorBrush WithAlpha(this SolidColorBrush baseBrush, float alpha)
        {
            return new SolidColorBrush(_WithAlpha(baseBrush.Color, alpha));
        }

        /// <summary>
        /// Color.FromRgb sets alpha to 255, so brushes made here are always fully opaque.
        /// </summary>
        public static SolidColorBrush CreateColor(byte r, byte g, byte b)
        {
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        /// <summary>
        /// The members match the seven ColourBucket properties and constructor arguments one for
        /// one, and GetIntensity maps each member to its property.
        /// </summary>
        public enum Intensity
        {
            Intensity5,
            Intensity10,
            Intensity25,
            Intensity50,
            Intensity75,
            Intensity100,
            Intensity130
        }

        /// <summary>
        /// Only the red, green and blue components are copied from the System.Drawing colour, so
        /// the resulting brush is always opaque.
        /// </summary>
        private static SolidColorBrush _FromHex(string hex)
        {
            var color = System.Drawing.ColorTranslator.FromHtml(hex);
            return new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
        }

        /// <summary>
        /// With the default alpha of 1f the colour stays fully opaque; AccentColourBrushAlpha020
        /// passes 0.2f instead.
        /// </summary>
        private static Color _FromRgbAlpha(byte r, byte g, byte b, float alpha = 1f)
        {
            return _WithAlpha(Color.FromRgb(r, g, b), alpha);
        }

        /// <summary>
        /// Color is a struct, so the parameter is a copy and setting ScA, the alpha on a 0 to 1
        /// scale, does not change the caller's colour.
        /// </summary>
        private static Color _WithAlpha(Color color, float alpha)
        {
            color.ScA = alpha;
            return color;
        }

        public static Greyscale GreyScale { get; } = new Greyscale();

        public static SolidColorBrush AccentColourBrushLight { get; } = new SolidColorBrush(_FromRgbAlpha(207, 225, 226));

        /// <summary>
        /// Alpha 0.2f makes this brush 20% opaque, for use as a light tint over other content.
        /// </summary>
        public static SolidColorBrush AccentColourBrushAlpha020 { get; } = new SolidColorBrush(_FromRgbAlpha(20, 148, 148, 0.2f));

        /// <summary>
        /// Each bucket parses its seven hex strings once in the constructor, and the arguments are
        /// taken in the same order as the Intensity members.
        /// </summary>
        public class ColourBucket
        {
            public ColourBucket(
                string intensity5, 
                string intensity10,
                string intensity25, 
                string intensity50, 
                string intensity75, 
                string intensity100, 
                string intensity130)
            {
                Intensity5 = _FromHex(intensity5);
                Intensity10 = _FromHex(intensity10);
                Intensity25 = _FromHex(intensity25);
                Intensity50 = _FromHex(intensity50);
                Intensity75 = _FromHex(intensity75);
                Intensity100 = _FromHex(intensity100);
                Intensity130 = _FromHex(intensity130);
            }

            public SolidColorBrush Intensity5 { get; }

            public SolidColorBrush Intensity10 { get; }

            public SolidColorBrush Intensity25 { get; }

            public SolidColorBrush Intensity50 { get; }

            public SolidColorBrush Intensity75 { get; }

            public SolidColorBrush Intensity100 { get; }

            public SolidColorBrush Intensity130 { get; }

            /// <summary>
            /// Returns one of the seven brushes created by the constructor, so repeated calls with
            /// the same intensity give the same object.
            /// </summary>
            public SolidColorBrush GetIntensity(Intensity intensity)
            {
                switch (intensity)
                {
                    case Intensity.Intensity5:
                        return Intensity5;
                    case Intensity.Intensity10:
                        return Intensity10;
                    case Intensity.Intensity25:
                        return Intensity25;
                    case Intensity.Intensity50:
                        return Intensity50;
                    case Intensity.Intensity75:
                        return Intensity75;
                    case Intensity.Intensity100:
                        return Intensity100;
                    case Intensity.Intensity130:
                        return Intensity130;
                    default:
                        // This branch runs only for a value outside the enum's named members, such
                        // as (Intensity)42; it logs a warning and falls back to the Intensity100
                        // brush rather than throwing.
                        Log.Warning("Invalid SolidColorBrush: {intensity}", intensity);
                        return Intensity100;
                }
            }
        }

        /// <summary>
        /// Static property initialisers run in textual order, so Green must stay above
        /// AccentColourBrush, which reads Green.Intensity100; if it were moved below, Green would
        /// still be null at that point and type initialisation would throw.
        /// </summary>
        public static ColourBucket Green { get; } = new ColourBucket(
            "#F4FBFB",
            "#E6F4F4",
            "#CBE7E7",
            "#89C9C9",
            "#429D9D",
            "#037C7C",
            "#0E6262"
        );

        public static ColourBucket Blue { get; } = new ColourBucket(
            "#F6FAFE",
            "#EDF5FD",
            "#D1E6FA",
            "#A3CCF5",
            "#4896E3",
            "#1064AC",
            "#144779"
        );

        public static ColourBucket Yellow { get; } = new ColourBucket(
            "#FFFCF0",
            "#FEF8E2",
            "#FDEDB4",
            "#FCE48F",
            "#FFDF70",
            "#FFC700",
            "#DF9320"
        );

        public static ColourBucket Orange { get; } = new ColourBucket(
            "#FFF7F0",
            "#FFF0E0",
            "#FFD9B3",
            "#FFBF80",
            "#F59F49",
            "#F2800D",
            "#A5590D"
        );

        public static ColourBucket Red { get; } = new ColourBucket(
            "#FFF6F5",
            "#FEECEB",
            "#FCD1CF",
            "#F9A19C",
            "#E76058",
            "#DF2B20",
            "#C1160B"
        );

        public static ColourBucket Purple { get; } = new ColourBucket(
            "#F3F0FE",
            "#EAE6FE",
            "#D6CFFC",
            "#B6A8FA",
            "#A392F9",
            "#856EF7",
            "#7055F6"
        );

        /// <summary>
        /// This is the same brush object as Green.Intensity100, so any change made through one is
        /// seen through the other.
        /// </summary>
        public static SolidColorBrush AccentColourBrush { get; } = Green.Intensity100;

        public static SolidColorBrush WebsiteBlue { get; } = new SolidColorBrush(_FromRgbAlpha(43, 104, 156));

        /// <summary>
        /// PrimaryBlue and SecondaryBlue are the Blue bucket's own Intensity100 and Intensity50
        /// instances.
        /// </summary>
        public static SolidColorBrush PrimaryBlue { get; } = Blue.Intensity100;
        public static SolidColorBrush SecondaryBlue { get; } = Blue.Intensity50;

        public static SolidColorBrush Red100 { get; } = Red.Intensity100;

        public static SolidColorBrush Red25 { get; } = Red.Intensity25;

        public static SolidColorBrush Yellow130 { get; } = Yellow.Intensity130;
        public static SolidColorBrush Yellow100 { get; } = Yellow.Intensity100;
        public static SolidColorBrush Yellow25 { get; } = Yellow.Intensity25;
        public static SolidColorBrush Yellow10 { get; } = Yellow.Intensity10;
        /// <summary>
        /// MediumYellow and Yellow100 both refer to the single Yellow.Intensity100 brush.
        /// </summary>
        public static SolidColorBrush MediumYellow { get; } = Yellow.Intensity100;

        public static SolidColorBrush Purple130 { get; } = Purple.Intensity130;
        public static SolidColorBrush Purple100 { get; } = Purple.Intensity100;
        public static SolidColorBrush Purple50 { get; } = Purple.Intensity50;
        public static SolidColorBrush Purple10 { get; } = Purple.Intensity10;
    }
}
