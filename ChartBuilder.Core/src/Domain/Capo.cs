/*
 * Pairs a fret number with a key and formats them for display.
 */
namespace ChartBuilder.Core.Domain
{
    public class Capo
    {
        public static readonly Capo None = new Capo{Key = "[No Capo]", Fret = -1};

        public int Fret {get;set;}
        public string Key {get;set;}

        public override string ToString()
        {
            // None is matched by its Key text, so any capo with that Key prints the same way.
            // Otherwise Fret 2 with Key A gives "2nd Fret (A)".
            if (Key == "[No Capo]")
            {
                return Key;
            }
            
            var suffix = "th";
            switch (Fret.ToString())
            {
                case "1": suffix = "st"; break;
                case "2": suffix = "nd"; break;
                case "3": suffix = "rd"; break;
            }

            return $"{Fret}{suffix} Fret ({Key})";
        }
    }
}
