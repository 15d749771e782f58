/*
 * Builds a small Lucene index of law articles in three categories and checks how IndexProvider
 * writes, updates, deletes, rebuilds, searches, highlights and pages them. It also checks PanGu
 * keyword splitting and boosting, and HTML to PDF conversion. IndexArticles is the shared setup,
 * also used by MainFormTests. It resets the categories, empties the index directory, adds three
 * articles and closes the writer, so each caller starts from the same three-document state. All
 * tests share one INDEX_DIR and one category store, so they depend on the assembly-wide setting
 * that turns off parallel test runs.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Lucene.Net.Analysis.PanGu;
using QuariTix.Law;
using Xunit;

namespace Tests
{
    public class LawIndexTests
    {
        /// <summary>
        /// Fixes the time and leaves keywords and background image empty, so a test varies only the
        /// ID, category, title and body.
        /// </summary>
        internal static HtmlDoc Article(string id, int cid, string title, string body)
        {
            return new HtmlDoc { ID = id, CID = cid, Title = title, Time = "2026-12-13", Keywords = "", BackgroundImage = "", BodyHtml = body };
        }

        /// <summary>
        /// Categories 民法 (with 合同法 under it) and 刑法, and three articles indexed in them.
        /// </summary>
        internal static CategoryInfo[] IndexArticles()
        {
            // Clears categories first so that categories left by earlier tests do not show up in
            // the tree or in category searches.
            LawDataTests.ClearCategories();
            var civil = new CategoryInfo { Name = "民法" };
            DataProvider.InsertCategory(civil);
            // ParentID reads civil.ID, which InsertCategory fills in, so the parent must be
            // inserted before the child.
            var contract = new CategoryInfo { Name = "合同法", ParentID = civil.ID };
            DataProvider.InsertCategory(contract);
            var criminal = new CategoryInfo { Name = "刑法" };
            DataProvider.InsertCategory(criminal);

            // Rebuild empties the shared directory before the writer opens; the count of 3
            // asserted below holds only when the index starts empty.
            IndexProvider.Rebuild(IndexProvider.INDEX_DIR);
            IndexProvider.CreateIndex(IndexProvider.INDEX_DIR);
            IndexProvider.IndexString(IndexProvider.INDEX_DIR, Article("1", contract.ID, "合同的订立", "当事人订立合同，应当具有相应的民事权利能力。"));
            IndexProvider.IndexString(IndexProvider.INDEX_DIR, Article("2", contract.ID, "合同的效力", "依法成立的合同，自成立时生效。"));
            // IndexString returns the document count after adding, which is 3 once the third
            // article is in.
            Assert.Equal(3, IndexProvider.IndexString(IndexProvider.INDEX_DIR, Article("3", criminal.ID, "犯罪", "故意犯罪，应当负刑事责任。")));
            // Closing the writer here lets later searches and CreateIndex calls open the same
            // directory.
            IndexProvider.Close();
            // Callers index this array by position: [0] civil, [1] contract, [2] criminal.
            return new[] { civil, contract, criminal };
        }

        [Fact]
        public void IndexIsWrittenUpdatedDeletedAndRebuilt()
        {
            var categories = IndexArticles();
            // Reopens the writer on the three existing documents; the merge settings below are set
            // and then read back unchanged.
            IndexProvider.CreateIndex(IndexProvider.INDEX_DIR);
            IndexProvider.MaxMergeFactor = 7;
            IndexProvider.MaxMergeDocs = 1000;
            IndexProvider.MinMergeDocs = 20;
            Assert.Equal(new[] { 7, 1000, 20 }, new[] { IndexProvider.MaxMergeFactor, IndexProvider.MaxMergeDocs, IndexProvider.MinMergeDocs });
            // A count of 4 shows that the writer appended to the existing index rather than
            // starting a new one.
            Assert.Equal(4, IndexProvider.IndexString(IndexProvider.INDEX_DIR, Article("4", categories[2].ID, "刑罚", "刑罚分为主刑和附加刑。")));
            // The close still commits, so the criminal category now holds articles 3 and 4.
            IndexProvider.CloseWithoutOptimize();
            Assert.Equal(2, IndexProvider.SearchByCategory(categories[2].ID).Count);

            // UpdateIndex replaces document "4" by its ID and moves it to the civil category,
            // which leaves only article 3 under criminal.
            IndexProvider.UpdateIndex(Article("4", categories[0].ID, "民事责任", "承担民事责任的方式。"));
            Assert.Equal("民事责任", IndexProvider.SearchByCategory(categories[0].ID).Single().Title);
            Assert.Equal(new[] { "3" }, IndexProvider.SearchByCategory(categories[2].ID).Select(a => a.ID));

            IndexProvider.DeleteIndex("4");
            Assert.Empty(IndexProvider.SearchByCategory(categories[0].ID));
            // After the delete the civil category is empty; Rebuild then clears the whole index,
            // so even the contract articles are gone.
            IndexProvider.Rebuild(IndexProvider.INDEX_DIR);
            Assert.Empty(IndexProvider.SearchByCategory(categories[1].ID));
        }

        [Fact]
        public void SearchFindsHighlightsAndPagesArticles()
        {
            var categories = IndexArticles();
            int count;
            // Arguments are page size 10 and page 1; count receives the total number of hits, here
            // both contract articles.
            var hits = IndexProvider.Search(IndexProvider.INDEX_DIR, "合同", 10, 1, out count);
            Assert.Equal(2, count);
            Assert.Equal(new[] { "1", "2" }, hits.Select(a => a.ID).OrderBy(id => id));
            // CName is filled from the category ID, and Html wraps each matched term in a red font
            // tag.
            Assert.All(hits, a => Assert.Equal("合同法", a.CName));
            Assert.Contains(hits, a => a.Html == "依法成立的<font color=\"red\">合同</font>，自成立时生效。");

            // With page size 1, page 2 returns the second hit of the first search in the same
            // order; page 3 at size 10 lies past the end and is empty.
            var page2 = IndexProvider.Search(IndexProvider.INDEX_DIR, "合同", 1, 2, out count);
            Assert.Equal(2, count);
            Assert.Equal(hits[1].ID, page2.Single().ID);
            Assert.Empty(IndexProvider.Search(IndexProvider.INDEX_DIR, "合同", 10, 3, out count));
            Assert.Equal("3", IndexProvider.Search(IndexProvider.INDEX_DIR, "刑事责任", 10, 1, out count).Single().ID);
            // A directory that holds no index gives no hits and a count of 0 instead of throwing.
            Assert.Empty(IndexProvider.Search(Path.Combine(IndexProvider.INDEX_DIR, "none"), "合同", 10, 1, out count));
            Assert.Equal(0, count);

            var article = IndexProvider.SearchByCategory(categories[1].ID).First();
            // Category listings are not highlighted, so Html equals BodyHtml.
            Assert.Equal(article.BodyHtml, article.Html);
            Assert.Equal("合同法", article.CName);

            // Each search closes the index files that it opened.
            int open = Directory.GetFileSystemEntries("/proc/self/fd").Length;
            // Counts this process's open descriptors through /proc/self/fd, which works only on
            // Linux. One leaked handle per search would add 20 over 20 searches and break the
            // margin of 5, which only absorbs runtime noise.
            for (int i = 0; i < 20; i++)
                IndexProvider.SearchByCategory(categories[1].ID);
            Assert.InRange(Directory.GetFileSystemEntries("/proc/self/fd").Length, 0, open + 5);
        }

        [Fact]
        public void KeywordsAreSegmentedAndBoosted()
        {
            // PanGu splits "合同的效力" into the two words and the particle between them.
            Assert.Equal(new List<string> { "合同", "的", "效力" }, IndexProvider.SplitKeyWords("合同的效力", new PanGuAnalyzer()));
            // The tokens are joined with spaces and boosted: here 合同 and 效力 get ^9.0 and 的 gets
            // ^3.0.
            Assert.Equal("合同^9.0 的^3.0 效力^9.0", IndexProvider.GetKeyWordsSplitBySpace("合同的效力", new PanGuTokenizer()));
        }

        [Fact]
        public void HtmlBecomesPdf()
        {
            string folder = Path.Combine(Path.GetTempPath(), "law-html");
            // HTMLToPdf is given the folder rather than the file, so the HTML page is written into
            // a dedicated temp folder.
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "article.html"), "<html><body><p>Contract Law</p><p>Article 8: a contract binds the parties.</p></body></html>");
            string pdf = Path.Combine(folder, "article.pdf");
            // Fills the target with 100000 zero bytes first; if those zeros remained at the end of
            // the file, the %%EOF check would fail.
            File.WriteAllBytes(pdf, new byte[100000]);
            new HtmlToPdf().HTMLToPdf(folder, pdf);
            Assert.EndsWith("%%EOF", File.ReadAllText(pdf).TrimEnd());

            // Runs pdftotext, which must be on PATH, with "-" so the text goes to stdout. The
            // output is read before WaitForExit so a full pipe cannot stall the child.
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", pdf + " -") { RedirectStandardOutput = true, UseShellExecute = false });
            string text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            Assert.Contains("Contract Law", text);
            Assert.Contains("Article 8: a contract binds the parties.", text);
        }
    }
}
