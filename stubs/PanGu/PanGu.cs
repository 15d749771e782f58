// Stand-in for PanGu, its Lucene analyzer and its highlighter, which no registry serves: only the members
// that QuariTix.Law's IndexProvider calls. Words are segmented by the served Lucene.Net.Analysis.SmartCn.
extern alias Lucene48;

using System.Collections.Generic;
using System.IO;
using System.Text;
using Lucene.Net.Analysis;
using Lucene48::Lucene.Net.Analysis.Cn.Smart;
using Lucene48::Lucene.Net.Analysis.TokenAttributes;

namespace PanGu
{
    /// <summary>
    /// A word of a text, at its position; a longer word ranks higher.
    /// </summary>
    public class WordInfo
    {
        public string Word;
        public int Position;
        public int Rank;
    }

    /// <summary>
    /// Segments a text into words.
    /// </summary>
    public class Segment
    {
        private static readonly SmartChineseAnalyzer analyzer =
            new SmartChineseAnalyzer(Lucene48::Lucene.Net.Util.LuceneVersion.LUCENE_48);

        /// <summary>
        /// The words of the text in order, each as it stands in the text; punctuation is left out.
        /// </summary>
        public ICollection<WordInfo> DoSegment(string text)
        {
            var words = new List<WordInfo>();
            lock (analyzer)
            {
                using (var stream = analyzer.GetTokenStream("", new StringReader(text)))
                {
                    var offset = stream.AddAttribute<IOffsetAttribute>();
                    stream.Reset();
                    while (stream.IncrementToken())
                    {
                        string word = text.Substring(offset.StartOffset, offset.EndOffset - offset.StartOffset);
                        words.Add(new WordInfo { Word = word, Position = offset.StartOffset, Rank = word.Length });
                    }
                    stream.End();
                }
            }
            return words;
        }
    }
}

namespace PanGu.Framework
{
    public static class Path
    {
        /// <summary>
        /// The running program's folder, ending with a separator.
        /// </summary>
        public static string GetAssemblyPath()
        {
            string path = System.AppDomain.CurrentDomain.BaseDirectory;
            return path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? path : path + System.IO.Path.DirectorySeparatorChar;
        }
    }

    public static class Stream
    {
        /// <summary>
        /// A stream that holds the string in the encoding, read from its start.
        /// </summary>
        public static System.IO.Stream WriteStringToStream(string text, Encoding encoding)
        {
            return new MemoryStream(encoding.GetBytes(text));
        }
    }
}

namespace PanGu.HighLight
{
    public class SimpleHTMLFormatter
    {
        internal readonly string Pre;
        internal readonly string Post;

        public SimpleHTMLFormatter(string pre, string post)
        {
            Pre = pre;
            Post = post;
        }
    }

    /// <summary>
    /// Marks the words of the keywords in a text.
    /// </summary>
    public class Highlighter
    {
        private readonly SimpleHTMLFormatter formatter;
        private readonly Segment segment;

        public Highlighter(SimpleHTMLFormatter formatter, Segment segment)
        {
            this.formatter = formatter;
            this.segment = segment;
        }

        /// <summary>
        /// The most characters of content that a fragment holds.
        /// </summary>
        public int FragmentSize { get; set; }

        /// <summary>
        /// At most FragmentSize characters of content from the occurrence of a keyword's word that has the most
        /// occurrences after it within that size, every occurrence in it wrapped in the formatter's tags; an
        /// empty string when no word occurs.
        /// </summary>
        public string GetBestFragment(string keywords, string content)
        {
            var marked = new bool[content.Length];
            var starts = new List<int>();
            foreach (WordInfo word in segment.DoSegment(keywords))
            {
                for (int i = content.IndexOf(word.Word, System.StringComparison.OrdinalIgnoreCase); i >= 0;
                     i = content.IndexOf(word.Word, i + 1, System.StringComparison.OrdinalIgnoreCase))
                {
                    starts.Add(i);
                    for (int j = i; j < i + word.Word.Length; j++)
                        marked[j] = true;
                }
            }
            if (starts.Count == 0)
                return string.Empty;

            int best = starts[0], bestCount = 0;
            foreach (int start in starts)
            {
                int count = starts.FindAll(s => s >= start && s < start + FragmentSize).Count;
                if (count > bestCount || (count == bestCount && start < best))
                {
                    best = start;
                    bestCount = count;
                }
            }
            int from = System.Math.Max(0, System.Math.Min(best, content.Length - FragmentSize));
            int to = System.Math.Min(content.Length, from + FragmentSize);

            var fragment = new StringBuilder();
            for (int i = from; i < to; i++)
            {
                if (marked[i] && (i == from || !marked[i - 1]))
                    fragment.Append(formatter.Pre);
                fragment.Append(content[i]);
                if (marked[i] && (i == to - 1 || !marked[i + 1]))
                    fragment.Append(formatter.Post);
            }
            return fragment.ToString();
        }
    }
}

namespace Lucene.Net.Analysis.PanGu
{
    using global::PanGu;

    /// <summary>
    /// Tokens are the words of the text that PanGu.Segment gives.
    /// </summary>
    public class PanGuAnalyzer : Analyzer
    {
        public PanGuAnalyzer() { }

        public PanGuAnalyzer(bool originalResult) { }

        public override TokenStream TokenStream(string fieldName, TextReader reader)
        {
            return new PanGuTokenizer(reader);
        }
    }

    public sealed class PanGuTokenizer : TokenStream
    {
        private readonly TextReader input;
        private IEnumerator<WordInfo> words;

        public PanGuTokenizer() { }

        public PanGuTokenizer(TextReader input)
        {
            this.input = input;
        }

        public ICollection<WordInfo> SegmentToWordInfos(string text)
        {
            return new Segment().DoSegment(text);
        }

        public override Token Next()
        {
            if (words == null)
                words = SegmentToWordInfos(input.ReadToEnd()).GetEnumerator();
            if (!words.MoveNext())
                return null;
            return new Token(words.Current.Word, words.Current.Position, words.Current.Position + words.Current.Word.Length);
        }
    }
}
