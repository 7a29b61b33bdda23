/*
 * Immutable float RGBA colour; alpha defaults to 1, and ToString prints only red, green and blue.
 */
namespace ChartBuilder.Core
{
	public struct Color
	{
		public float R { get; }
		public float G { get; }
		public float B { get; }
		public float A { get; }

		public Color(float r, float g, float b, float a = 1)
		{
			B = b;
			G = g;
			R = r;
			A = a;
		}

        public override string ToString()
        {
            return $"{R}, {G}, {B}";
        }
    }
}
