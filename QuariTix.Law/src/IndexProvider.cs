/*
 * Keeps a Lucene index of HtmlDoc articles in one static, shared IndexWriter and searches it with
 * the PanGu analyzer. CreateIndex or Rebuild opens the writer. IndexString adds documents through
 * it, and Close or CloseWithoutOptimize releases it, so IndexString depends on an earlier
 * CreateIndex. DeleteIndex and UpdateIndex open and close the writer themselves against INDEX_DIR.
 * Search turns the query into weighted terms, pages through the hits and highlights the body text,
 * while SearchByCategory returns every hit for one category id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lucene.Net.Index;
using Lucene.Net.Analysis;
using PanGu;
using Lucene.Net.Search;
using Lucene.Net.Documents;
using Lucene.Net.QueryParsers;
using System.IO;
using Lucene.Net.Analysis.PanGu;
using PanGu.HighLight;
using System.Globalization;

namespace QuariTix.Law {
    public class IndexProvider {
        #region 变量及属性
        /// <summary>
        /// Shared by every writing method and replaced by each CreateIndex or Rebuild call; the
        /// properties below touch it only when it is not null.
        /// </summary>
        static IndexWriter writer;

        /// <summary>
        /// 索引文件目录
        /// </summary>
        public static string INDEX_DIR {
            // DocIndex is appended straight onto the assembly path, with no separator added here.
            get { return PanGu.Framework.Path.GetAssemblyPath() + @"DocIndex"; }
        }

        /// <summary>
        /// 索引合并因子
        /// </summary>
        public static int MaxMergeFactor {
            // A result of 0 here means no writer has been opened, not a real merge factor; the
            // setter does nothing in that case.
            get { return writer == null ? 0 : writer.GetMergeFactor(); }
            set { if (writer != null) writer.SetMergeFactor(value); }
        }

        /// <summary>
        /// 单个索引最大文档数
        /// </summary>
        public static int MaxMergeDocs {
            get { return writer == null ? 0 : writer.GetMaxMergeDocs(); }
            set { if (writer != null) writer.SetMaxMergeDocs(value); }
        }

        /// <summary>
        /// 写入索引文件新文档前内存最大载入文档数
        /// </summary>
        public static int MinMergeDocs {
            get { return writer == null ? 0 : writer.GetMaxBufferedDocs(); }
            set { if (writer != null) writer.SetMaxBufferedDocs(value); }
        }
        #endregion

        /// <summary>
        /// 创建索引
        /// </summary>
        public static void CreateIndex(string indexDir) {
            try {
                // Tries to open an existing index for appending (create=false); if that throws,
                // for example because no index exists yet, the catch creates a new empty index
                // instead.
                writer = new IndexWriter(indexDir, new PanGuAnalyzer(), false);
            } catch {
                writer = new IndexWriter(indexDir, new PanGuAnalyzer(), true);
            }
        }

        public static void Rebuild(string indexDir) {
            // create=true discards any existing index at indexDir, so this leaves an empty,
            // optimized index and a closed static writer.
            writer = new IndexWriter(indexDir, new PanGuAnalyzer(), true);
            writer.Optimize();
            writer.Close();
        }

        /// <summary>
        /// Writes to whatever index the shared writer is already open on, so CreateIndex must have
        /// run first; it returns the writer's document count after the add.
        /// </summary>
        public static int IndexString(string indexDir, HtmlDoc article) {
            Document doc = PopulateDocument(article);
            writer.AddDocument(doc);
            return writer.DocCount();
        }


        /// <summary>
        /// All seven fields are stored so that the search methods can rebuild an HtmlDoc from a
        /// hit. id, cid, title and body are tokenized, while bg, keywords and time are indexed as
        /// single whole terms.
        /// </summary>
        private static Document PopulateDocument(HtmlDoc article) {
            Document doc = new Document();
            Field field = new Field("id", article.ID, Field.Store.YES, Field.Index.TOKENIZED);
            doc.Add(field);
            // cid is formatted with the invariant culture so it can be parsed back with int.Parse
            // in the search methods.
            field = new Field("cid", article.CID.ToString(CultureInfo.InvariantCulture), Field.Store.YES, Field.Index.TOKENIZED);
            doc.Add(field);
            field = new Field("bg", article.BackgroundImage, Field.Store.YES, Field.Index.UN_TOKENIZED);
            doc.Add(field);
            field = new Field("title", article.Title, Field.Store.YES, Field.Index.TOKENIZED);
            doc.Add(field);
            field = new Field("keywords", article.Keywords, Field.Store.YES, Field.Index.UN_TOKENIZED);
            doc.Add(field);
            field = new Field("time", article.Time, Field.Store.YES, Field.Index.UN_TOKENIZED);
            doc.Add(field);
            field = new Field("body", article.BodyHtml, Field.Store.YES, Field.Index.TOKENIZED);
            doc.Add(field);
            return doc;
        }

        /// <summary>
        /// Opens the default index and removes every document whose id term equals articleID; the
        /// finally closes the writer even if the delete throws.
        /// </summary>
        public static void DeleteIndex(string articleID) {
            CreateIndex(IndexProvider.INDEX_DIR);
            try {
                Term term = new Term("id", articleID);
                writer.DeleteDocuments(term);
            } finally {
                if (writer != null) writer.Close();
            }
        }

        /// <summary>
        /// UpdateDocument deletes the documents matching the id term and adds the rebuilt document
        /// in one call; closing the writer in finally commits the change.
        /// </summary>
        public static void UpdateIndex(HtmlDoc article) {
            CreateIndex(IndexProvider.INDEX_DIR);
            try {
                Document doc = PopulateDocument(article);
                Term term = new Term("id", article.ID.ToString(CultureInfo.InvariantCulture));
                writer.UpdateDocument(term, doc);
            } finally {
                if (writer != null) writer.Close();
            }
        }

        public static void CloseWithoutOptimize() {
            writer.Close();
        }

        /// <summary>
        /// Optimize merges the segments before closing, which CloseWithoutOptimize skips.
        /// </summary>
        public static void Close() {
            writer.Optimize();
            writer.Close();
        }

        /// <summary>
        /// 分词搜索
        /// </summary>
        public static List<HtmlDoc> Search(string indexDir, string q, int pageLen, int pageNo, out int recCount) {
            // recCount stays 0 when the index directory is missing.
            recCount = 0;
            if (!Directory.Exists(indexDir))
                return new List<HtmlDoc>();
            var originalQ = q;                                                                      //原关键字
            string fieldName = "body";
            IndexSearcher searcher = new IndexSearcher(indexDir);
            // Rewrites the query as space-separated boosted terms against body, for example a
            // segment of rank 2 becomes "word^9.0".
            q = GetKeyWordsSplitBySpace(q, new PanGuTokenizer());                                   // 分词搜索

            QueryParser queryParser = new QueryParser(fieldName, new PanGuAnalyzer(true));
            Query query = queryParser.Parse(q);
            Hits hits = searcher.Search(query);
            List<HtmlDoc> list = new List<HtmlDoc>();
            recCount = hits.Length();
            // pageNo is 1-based, so pageLen 10 and pageNo 3 start at hit 20; the loop stops at the
            // last hit or once pageLen articles are collected.
            int startIndex = (pageNo - 1) * pageLen;
            SimpleHTMLFormatter formatter = new SimpleHTMLFormatter("<font color=\"red\">", "</font>");
            var highlighter = new Highlighter(formatter, new Segment());        // 实例化高亮器
            // Caps the highlighted fragment at 8000 characters.
            highlighter.FragmentSize = 8000; //摘要最大长度，当所有内容大于次设置时内容会被截取
            while (startIndex < recCount && list.Count < pageLen) {
                // A hit that throws while being read, such as a non-numeric cid or an unknown
                // category, is logged and skipped, and the loop then reads the next hit to fill
                // the page.
                try {
                    HtmlDoc article = new HtmlDoc();
                    article.ID = hits.Doc(startIndex).Get("id");
                    article.Title = hits.Doc(startIndex).Get("title");
                    article.Time = hits.Doc(startIndex).Get("time");
                    article.Keywords = hits.Doc(startIndex).Get("keywords");
                    article.BackgroundImage = hits.Doc(startIndex).Get("bg");
                    article.BodyHtml = hits.Doc(startIndex).Get("body");
                    article.CID = int.Parse(hits.Doc(startIndex).Get("cid"));
                    article.CName = DataProvider.GetCategoryByID(article.CID).Name;
                    // Highlights using the original query text, not the boosted string passed to
                    // the parser.
                    article.Html = highlighter.GetBestFragment(originalQ, article.BodyHtml);
                    list.Add(article);
                } catch (Exception e) {
                    Console.WriteLine(e.Message);
                } finally {
                    // Runs in finally so the index always advances, even after a failed hit;
                    // without it the loop would retry the same hit forever.
                    startIndex++;
                }
            }
            searcher.Close();
            return list;
        }

        public static List<HtmlDoc> SearchByCategory(int id) {
            if (!Directory.Exists(INDEX_DIR))
                return new List<HtmlDoc>();
            IndexSearcher searcher = new IndexSearcher(INDEX_DIR);

            // An exact single-term match on cid with no paging, so every hit is loaded.
            Query query = new TermQuery(new Term("cid", id.ToString()));
            Hits hits = searcher.Search(query);
            List<HtmlDoc> list = new List<HtmlDoc>();
            for (int i = 0; i < hits.Length(); i++) {
                HtmlDoc article = new HtmlDoc();
                article.ID = hits.Doc(i).Get("id");
                article.CID = int.Parse(hits.Doc(i).Get("cid"));
                article.CName = DataProvider.GetCategoryByID(article.CID).Name;
                article.Title = hits.Doc(i).Get("title");
                article.Time = hits.Doc(i).Get("time");
                article.Keywords = hits.Doc(i).Get("keywords");
                article.BackgroundImage = hits.Doc(i).Get("bg");
                article.BodyHtml = hits.Doc(i).Get("body");
                // No highlighting is done here, so Html is simply the raw stored body.
                article.Html = article.BodyHtml;
                list.Add(article);
            }
            searcher.Close();
            return list;
        }

        #region 搜索时分词
        /// <summary>
        /// 搜索关键词分词成一个关键词集合
        /// </summary>
        public static List<string> SplitKeyWords(string keywords, Analyzer analyzer) {
            // The keywords are read back through a UTF-8 stream so the analyzer's token offsets
            // line up with the original string.
            StreamReader reader = new StreamReader(PanGu.Framework.Stream.WriteStringToStream(keywords, Encoding.UTF8), Encoding.UTF8);
            TokenStream ts = analyzer.TokenStream("", reader);
            Token t = ts.Next();
            List<string> words = new List<string>();
            while (t != null) {
                // Each word is cut from the original keywords using the token offsets, so it keeps
                // the input's original form.
                words.Add(keywords.Substring(t.StartOffset(), t.EndOffset() - t.StartOffset()));
                t = ts.Next();
            }
            return words;
        }

        public static string GetKeyWordsSplitBySpace(string keywords, PanGuTokenizer tokenizer) {
            StringBuilder result = new StringBuilder();
            ICollection<WordInfo> words = tokenizer.SegmentToWordInfos(keywords);
            foreach (var word in words) {
                if (word == null) {
                    continue;
                }
                // Each weight is 3 raised to the word's Rank, truncated to an int: rank 0 gives 1,
                // rank 1 gives 3 and rank 2 gives 9. The trailing space is trimmed afterwards, and
                // empty input returns an empty string.
                result.AppendFormat("{0}^{1}.0 ", word.Word, (int)Math.Pow(3, word.Rank));
            }
            return result.ToString().Trim();
        }
        #endregion
    }
}
