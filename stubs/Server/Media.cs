// Stand-in for the app's backend: files it serves, made from the catalogue (rehearsal-mix audio as WAV, waveform and cover images as PNG, lead sheets as PDF).
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;

namespace ChartBuilder.Server
{
    public static class Media
    {
        public const int SampleRate = 8000;

        /// <summary>
        /// One part of a song in one key, sections in the given order: each section holds the root of its first
        /// chord. Drums are noise bursts on the beat, bass the root an octave down, piano the triad, the vocal
        /// the root an octave up.
        /// </summary>
        public static float[] Part(Song song, int keyIndex, int partID, IList<int> sectionOrder)
        {
            var beat = 60.0 / (double)song.Bpm;
            var sectionLength = (int)(Catalog.SectionSeconds(song) * SampleRate);
            var samples = new float[sectionLength * sectionOrder.Count];
            var random = new Random(song.ID * 31 + partID);
            for (var n = 0; n < sectionOrder.Count; n++)
            {
                var chart = song.Charts[keyIndex][sectionOrder[n]];
                var chord = Regex.Match(chart, @"\[([A-G][b#]?m?)").Groups[1].Value;
                var root = Catalog.Semitone(chord.Length > 0 ? chord : song.Keys[keyIndex]);
                var minor = chord.EndsWith("m");
                var frequency = 220 * Math.Pow(2, root / 12.0);
                for (var i = 0; i < sectionLength; i++)
                {
                    var t = (double)i / SampleRate;
                    var inBeat = t % beat;
                    double v = partID switch
                    {
                        6 => inBeat < 0.08 ? (random.NextDouble() * 2 - 1) * (1 - inBeat / 0.08) : 0,
                        20 => Math.Sin(2 * Math.PI * frequency / 2 * t),
                        30 => (Math.Sin(2 * Math.PI * frequency * t) + Math.Sin(2 * Math.PI * frequency * Math.Pow(2, (minor ? 3 : 4) / 12.0) * t)
                               + Math.Sin(2 * Math.PI * frequency * Math.Pow(2, 7 / 12.0) * t)) / 3 * Math.Exp(-3 * inBeat),
                        _ => Math.Sin(2 * Math.PI * frequency * 2 * t + 0.3 * Math.Sin(2 * Math.PI * 5 * t))
                    };
                    samples[n * sectionLength + i] = (float)(v * 0.8);
                }
            }
            return samples;
        }

        /// <summary>
        /// The reference track has every part alike; "up" puts one part over the others, "minus" leaves it out.
        /// A preview is cut to its window (whole seconds): the client plays it from the window's start.
        /// </summary>
        public static byte[] Mix(Song song, int keyIndex, IEnumerable<Part> parts, int partID, string mixType, IList<int> sectionOrder, int previewStart = 0, int previewEnd = 0)
        {
            float[] sum = null;
            foreach (var part in parts.Where(p => p.ID != 1203))
            {
                var gain = partID == 1203 ? 0.4f : part.ID == partID ? (mixType == "minus" ? 0f : 0.8f) : (mixType == "minus" ? 0.4f : 0.2f);
                var samples = Part(song, keyIndex, part.ID, sectionOrder);
                sum ??= new float[samples.Length];
                for (var i = 0; i < samples.Length; i++)
                    sum[i] += samples[i] * gain;
            }
            if (previewEnd > previewStart)
                sum = sum.Skip(previewStart * SampleRate).Take((previewEnd - previewStart) * SampleRate).ToArray();
            return Wav(sum);
        }

        public static byte[] Wav(float[] samples)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples.Length * 2); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(SampleRate); w.Write(SampleRate * 2); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples.Length * 2);
            foreach (var s in samples)
                w.Write((short)(Math.Clamp(s, -1f, 1f) * short.MaxValue));
            return stream.ToArray();
        }

        /// <summary>The peaks of a WAV file's samples as light bars on a dark ground.</summary>
        public static byte[] Waveform(byte[] wav, int width = 300, int height = 60)
        {
            var count = (wav.Length - 44) / 2;
            var peaks = new double[width];
            for (var i = 0; i < count; i++)
            {
                var x = (int)((long)i * width / count);
                peaks[x] = Math.Max(peaks[x], Math.Abs(BitConverter.ToInt16(wav, 44 + i * 2) / (double)short.MaxValue));
            }
            return Png(width, height, (x, y) => Math.Abs(y - height / 2.0) <= peaks[x] * height / 2 ? (230, 230, 230) : (40, 40, 48));
        }

        /// <summary>A cover: a colour taken from the name, with a lighter band across the middle.</summary>
        public static byte[] Cover(string name, int size)
        {
            var hash = name.Aggregate(17, (h, c) => h * 31 + c) & 0xFFFFFF;
            var (r, g, b) = ((hash >> 16) & 0x7F, (hash >> 8) & 0x7F, hash & 0x7F);
            return Png(size, size, (x, y) => Math.Abs(y - size / 2) < size / 8 ? (r + 120, g + 120, b + 120) : (r + 40, g + 40, b + 40));
        }

        public static byte[] Png(int width, int height, Func<int, int, (int r, int g, int b)> pixel)
        {
            var raw = new MemoryStream();
            for (var y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (var x = 0; x < width; x++)
                {
                    var (r, g, b) = pixel(x, y);
                    raw.WriteByte((byte)r); raw.WriteByte((byte)g); raw.WriteByte((byte)b);
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
                raw.WriteTo(z);
            var header = new byte[13];
            BigEndian(header, 0, width); BigEndian(header, 4, height);
            header[8] = 8; header[9] = 2;
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void BigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24); buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8); buffer[offset + 3] = (byte)value;
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var bytes = new byte[12 + data.Length];
            BigEndian(bytes, 0, data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(bytes, 4);
            data.CopyTo(bytes, 8);
            BigEndian(bytes, 8 + data.Length, (int)Crc32(bytes, 4, 4 + data.Length));
            png.Write(bytes);
        }

        static uint Crc32(byte[] bytes, int offset, int count)
        {
            var crc = 0xFFFFFFFFu;
            for (var i = offset; i < offset + count; i++)
            {
                crc ^= bytes[i];
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        /// <summary>ChordPro as two lines, the chords above the words they stand on.</summary>
        public static IEnumerable<string> ChordsOverWords(string chordPro)
        {
            foreach (var line in chordPro.Split('\n'))
            {
                var chords = new StringBuilder();
                var words = new StringBuilder();
                foreach (Match m in Regex.Matches(line, @"\[([^\]]*)\]|[^\[]+"))
                {
                    if (m.Groups[1].Success)
                    {
                        if (chords.Length > words.Length)
                            words.Append(' ', chords.Length - words.Length);
                        chords.Append(' ', words.Length - chords.Length).Append(m.Groups[1].Value).Append(' ');
                    }
                    else
                        words.Append(m.Value);
                }
                if (chords.Length > 0)
                    yield return chords.ToString().TrimEnd();
                if (words.ToString().Trim().Length > 0)
                    yield return words.ToString();
            }
        }

        /// <summary>A one-page PDF of a song's chart in one key, in a fixed-width font.</summary>
        public static byte[] LeadSheet(Song song, int keyIndex, string artist)
        {
            var lines = new List<string> { song.Title, $"{artist} - Key of {song.Keys[keyIndex]} - {song.Bpm} bpm - {song.Time}", $"Words: {song.Writers}", "" };
            for (var i = 0; i < song.Sections.Count; i++)
            {
                lines.Add(song.Sections[i].Title.ToUpperInvariant());
                lines.AddRange(ChordsOverWords(song.Charts[keyIndex][i]));
                lines.Add("");
            }
            var text = new StringBuilder("BT /F1 11 Tf 14 TL 50 750 Td\n");
            foreach (var line in lines.Take(50))
                text.Append('(').Append(Regex.Replace(line, @"[\\()]", @"\$0").Replace('\u2019', '\'')).Append(") Tj T*\n");
            text.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier >>",
                $"<< /Length {Encoding.Latin1.GetByteCount(text.ToString())} >>\nstream\n{text}\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
