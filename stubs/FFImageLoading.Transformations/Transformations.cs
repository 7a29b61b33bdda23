// Stand-in for FFImageLoading.Transformations: the settings of each transformation; applying them to the pixels is the platform renderer's work, which has no place here.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public double BorderSize { get; set; }
        public string BorderHexColor { get; set; }
    }

    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }
        public bool EnableSolidColor { get; set; }
    }

    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; }
    }

    public class BlurredTransformation : ITransformation
    {
        public double Radius { get; set; }
    }

    public class ColorSpaceTransformation : ITransformation
    {
        /// <summary>
        /// Rows R, G, B, A and W (the constant term); column j gives the weight of that row in channel j.
        /// </summary>
        public float[][] RGBAWMatrix { get; set; }
    }

    public static class FFColorMatrix
    {
        /// <summary>
        /// Each colour channel becomes 1 - channel; alpha is kept.
        /// </summary>
        public static readonly float[][] InvertColorMatrix =
        {
            new float[] { -1, 0, 0, 0, 0 },
            new float[] { 0, -1, 0, 0, 0 },
            new float[] { 0, 0, -1, 0, 0 },
            new float[] { 0, 0, 0, 1, 0 },
            new float[] { 1, 1, 1, 0, 1 },
        };
    }
}
