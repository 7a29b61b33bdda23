/*
 * Models a capo choice as a fret number and the key the chord shapes are played in, and renders it
 * as text such as "3rd Fret (A)"; the shared None instance stands for no capo.
 */
#region

using Chordinator.Core.Domain;
using Chordinator.Parsing;
using ChartBuilder.Core.Utility;

#endregion

namespace ChartBuilder.Core
{
    public class Capo
    {
        public static readonly Capo None = new Capo { Key = "[No Capo]", Fret = -1 };
        public string OriginalKey { get; set; }
        public int Fret { get; set; }
        public string Key { get; set; }

        public override string ToString()
        {
            // The sentinel check is on the Key text, so None prints "[No Capo]" without its Fret
            // of -1.
            if (Key == "[No Capo]")
            {
                return Key;
            }

            // Use appropriate ending for each number
            var numberEnding = "th";
            // Only the exact strings "1", "2" and "3" get special endings; any other value,
            // including -1, gets "th".
            switch (Fret.ToString())
            {
                case "1":
                    numberEnding = "st";
                    break;
                case "2":
                    numberEnding = "nd";
                    break;
                case "3":
                    numberEnding = "rd";
                    break;
            }

            return $"{Fret}{numberEnding} Fret ({Key})";
        }
    }
}
