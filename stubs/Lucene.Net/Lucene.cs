// Stand-in for Lucene.Net 2.x, which no registry serves: only the members that QuariTix.Law's IndexProvider
// calls, each handing the work to the served Lucene.Net 4.8 (a real index on disk, real queries).
extern alias Lucene48;

using System.Collections.Generic;
using System.IO;
using Real = Lucene48::Lucene.Net;
using Lucene48::Lucene.Net.Analysis.TokenAttributes;

namespace Lucene.Net.Analysis
{
    /// <summary>
    /// Splits a field's text into tokens.
    /// </summary>
    public abstract class Analyzer
    {
        public abstract TokenStream TokenStream(string fieldName, TextReader reader);

        /// <summary>
        /// This analyzer as Lucene 4.8 sees it.
        /// </summary>
        internal Real.Analysis.Analyzer ToLucene48()
        {
            return new Adapter(this);
        }

        private sealed class Adapter : Real.Analysis.Analyzer
        {
            private readonly Analyzer analyzer;

            public Adapter(Analyzer analyzer)
            {
                this.analyzer = analyzer;
            }

            protected override Real.Analysis.TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
            {
                return new Real.Analysis.TokenStreamComponents(new AdapterTokenizer(analyzer, fieldName, reader));
            }
        }

        private sealed class AdapterTokenizer : Real.Analysis.Tokenizer
        {
            private readonly Analyzer analyzer;
            private readonly string fieldName;
            private readonly ICharTermAttribute termAttribute;
            private readonly IOffsetAttribute offsetAttribute;
            private TokenStream tokens;
            private int end;

            public AdapterTokenizer(Analyzer analyzer, string fieldName, TextReader reader) : base(reader)
            {
                this.analyzer = analyzer;
                this.fieldName = fieldName;
                termAttribute = AddAttribute<ICharTermAttribute>();
                offsetAttribute = AddAttribute<IOffsetAttribute>();
            }

            public override void Reset()
            {
                base.Reset();
                tokens = analyzer.TokenStream(fieldName, m_input);
                end = 0;
            }

            public override bool IncrementToken()
            {
                ClearAttributes();
                Token token = tokens.Next();
                if (token == null)
                    return false;
                termAttribute.SetEmpty().Append(token.TermText());
                offsetAttribute.SetOffset(CorrectOffset(token.StartOffset()), CorrectOffset(token.EndOffset()));
                end = token.EndOffset();
                return true;
            }

            public override void End()
            {
                base.End();
                offsetAttribute.SetOffset(CorrectOffset(end), CorrectOffset(end));
            }
        }
    }

    /// <summary>
    /// Gives the tokens one by one; null after the last.
    /// </summary>
    public abstract class TokenStream
    {
        public abstract Token Next();
    }

    public class Token
    {
        private readonly string termText;
        private readonly int startOffset;
        private readonly int endOffset;

        public Token(string text, int start, int end)
        {
            termText = text;
            startOffset = start;
            endOffset = end;
        }

        public string TermText() { return termText; }
        public int StartOffset() { return startOffset; }
        public int EndOffset() { return endOffset; }
    }
}

namespace Lucene.Net.Documents
{
    public class Field
    {
        public enum Store { YES }
        public enum Index { TOKENIZED, UN_TOKENIZED }

        private readonly Real.Documents.Field field;

        public Field(string name, string value, Store store, Index index)
        {
            var type = new Real.Documents.FieldType
            {
                IsIndexed = true,
                IsStored = store == Store.YES,
                IsTokenized = index == Index.TOKENIZED
            };
            field = new Real.Documents.Field(name, value, type);
        }

        internal Real.Documents.Field ToLucene48() { return field; }
    }

    public class Document
    {
        internal readonly Real.Documents.Document Lucene48;

        public Document() : this(new Real.Documents.Document()) { }

        internal Document(Real.Documents.Document document)
        {
            Lucene48 = document;
        }

        public void Add(Field field) { Lucene48.Add(field.ToLucene48()); }

        /// <summary>
        /// The stored value of the field, or null.
        /// </summary>
        public string Get(string name) { return Lucene48.Get(name); }
    }
}

namespace Lucene.Net.Index
{
    using Lucene.Net.Analysis;
    using Lucene.Net.Documents;

    public class Term
    {
        internal readonly Real.Index.Term Lucene48;

        public Term(string field, string text)
        {
            Lucene48 = new Real.Index.Term(field, text);
        }
    }

    /// <summary>
    /// Writes the index in a folder. Without create, an index must already be there, or the constructor throws.
    /// </summary>
    public class IndexWriter
    {
        private readonly Real.Index.IndexWriter writer;
        private readonly Real.Index.LogMergePolicy mergePolicy = new Real.Index.LogByteSizeMergePolicy();

        public IndexWriter(string path, Analyzer analyzer, bool create)
        {
            var config = new Real.Index.IndexWriterConfig(Real.Util.LuceneVersion.LUCENE_48, analyzer.ToLucene48())
            {
                OpenMode = create ? Real.Index.OpenMode.CREATE : Real.Index.OpenMode.APPEND,
                MergePolicy = mergePolicy
            };
            writer = new Real.Index.IndexWriter(Real.Store.FSDirectory.Open(path), config);
        }

        public int GetMergeFactor() { return mergePolicy.MergeFactor; }
        public void SetMergeFactor(int value) { mergePolicy.MergeFactor = value; }
        public int GetMaxMergeDocs() { return mergePolicy.MaxMergeDocs; }
        public void SetMaxMergeDocs(int value) { mergePolicy.MaxMergeDocs = value; }
        public int GetMaxBufferedDocs() { return writer.Config.MaxBufferedDocs; }
        public void SetMaxBufferedDocs(int value) { writer.Config.MaxBufferedDocs = value; }

        public void AddDocument(Document document) { writer.AddDocument(document.Lucene48); }
        public void DeleteDocuments(Term term) { writer.DeleteDocuments(term.Lucene48); }
        public void UpdateDocument(Term term, Document document) { writer.UpdateDocument(term.Lucene48, document.Lucene48); }

        /// <summary>
        /// The number of documents, those still buffered included.
        /// </summary>
        public int DocCount() { return writer.NumDocs; }

        public void Optimize() { writer.ForceMerge(1); }

        public void Close()
        {
            var directory = writer.Directory;
            writer.Dispose();
            directory.Dispose();
        }
    }
}

namespace Lucene.Net.Search
{
    using Lucene.Net.Documents;
    using Lucene.Net.Index;

    public abstract class Query
    {
        internal abstract Real.Search.Query ToLucene48();
    }

    public class TermQuery : Query
    {
        private readonly Term term;

        public TermQuery(Term term)
        {
            this.term = term;
        }

        internal override Real.Search.Query ToLucene48() { return new Real.Search.TermQuery(term.Lucene48); }
    }

    internal class ParsedQuery : Query
    {
        private readonly Real.Search.Query query;

        public ParsedQuery(Real.Search.Query query)
        {
            this.query = query;
        }

        internal override Real.Search.Query ToLucene48() { return query; }
    }

    /// <summary>
    /// Searches the index in a folder.
    /// </summary>
    public class IndexSearcher
    {
        private readonly Real.Index.DirectoryReader reader;

        public IndexSearcher(string path)
        {
            reader = Real.Index.DirectoryReader.Open(Real.Store.FSDirectory.Open(path));
        }

        /// <summary>
        /// Every matching document, best first.
        /// </summary>
        public Hits Search(Query query)
        {
            var searcher = new Real.Search.IndexSearcher(reader);
            // Loads the stored document of every hit at once, up to the reader's MaxDoc (at least
            // 1), unlike Lucene.Net 2.x, whose Hits fetches documents lazily as they are asked
            // for.
            var found = searcher.Search(query.ToLucene48(), System.Math.Max(1, reader.MaxDoc));
            var documents = new List<Document>();
            foreach (var hit in found.ScoreDocs)
                documents.Add(new Document(searcher.Doc(hit.Doc)));
            return new Hits(documents);
        }

        public void Close()
        {
            var directory = reader.Directory;
            reader.Dispose();
            directory.Dispose();
        }
    }

    public class Hits
    {
        private readonly List<Document> documents;

        internal Hits(List<Document> documents)
        {
            this.documents = documents;
        }

        public int Length() { return documents.Count; }
        public Document Doc(int n) { return documents[n]; }
    }
}

namespace Lucene.Net.QueryParsers
{
    using Lucene.Net.Analysis;
    using Lucene.Net.Search;

    /// <summary>
    /// Parses the query syntax (terms, boosts such as word^9.0, ...) over a default field.
    /// </summary>
    public class QueryParser
    {
        private readonly Lucene48::Lucene.Net.QueryParsers.Classic.QueryParser parser;

        public QueryParser(string field, Analyzer analyzer)
        {
            parser = new Lucene48::Lucene.Net.QueryParsers.Classic.QueryParser(Real.Util.LuceneVersion.LUCENE_48, field, analyzer.ToLucene48());
        }

        public Query Parse(string query) { return new ParsedQuery(parser.Parse(query)); }
    }
}
