namespace ChartBuilder.Core
{
    public static class ChordDisplayDefault
    {
        public static string Numeral = "I";
        public static string Number = "1";
        public static string DoReMi = "Do";
    }
}
