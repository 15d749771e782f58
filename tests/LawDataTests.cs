/*
 * Runs against the SQLite law database beside the test binaries. It covers DataProvider's category
 * calls, SQLiteHelper's statement, scalar, reader, data set and paging calls, and the mapping of
 * reader rows onto model properties. ClearCategories empties the Category table at the start of
 * each database test and is also called from CategoryTreeTests, so each of those tests starts from
 * its own inserts. The mapping tests use an in-memory DataTable reader whose column names differ
 * in case from the Row properties and whose values, apart from ID, are strings.
 */
using System;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;
using QuariTix.Law;
using Xunit;

namespace Tests
{
    public class LawDataTests
    {
        /// <summary>
        /// Points to db/law.db under the application base directory, so the database file has to be
        /// there at run time.
        /// </summary>
        internal static readonly string ConnectionString = "Data Source=" + System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", "law.db");

        internal static void ClearCategories()
        {
            SQLiteHelper.ExecuteNonQuery(ConnectionString, "delete from Category");
        }

        [Fact]
        public void CategoriesAreStoredReadAndDeleted()
        {
            ClearCategories();
            var civil = new CategoryInfo { Name = "民法", ParentID = 0 };
            // InsertCategory writes the new ID back into the object, and the child then uses it as
            // its ParentID.
            DataProvider.InsertCategory(civil);
            var contract = new CategoryInfo { Name = "合同", ParentID = civil.ID };
            DataProvider.InsertCategory(contract);
            Assert.NotEqual(civil.ID, contract.ID);

            contract.Name = "合同法";
            DataProvider.UpdateCategory(contract);
            var read = DataProvider.GetCategoryByID(contract.ID);
            Assert.Equal(new object[] { contract.ID, "合同法", civil.ID }, new object[] { read.ID, read.Name, read.ParentID });
            // An unknown ID gives null.
            Assert.Null(DataProvider.GetCategoryByID(contract.ID + 100));
            // GetCategories returns only the direct children of the given parent, so the top-level
            // call lists only the civil category.
            Assert.Equal(new[] { civil.ID }, DataProvider.GetCategories(0).Select(c => c.ID));
            Assert.Equal(new[] { contract.ID }, DataProvider.GetCategories(civil.ID).Select(c => c.ID));
            Assert.Equal(2, DataProvider.GetAllCategories().Count);

            DataProvider.DeleteCategory(contract.ID);
            Assert.Empty(DataProvider.GetCategories(civil.ID));
        }

        [Fact]
        public void HelperRunsStatementsAndRollsBackAFailure()
        {
            ClearCategories();
            // One statement that inserts two rows reports 2 affected rows.
            Assert.Equal(2, SQLiteHelper.ExecuteNonQuery(ConnectionString, "insert into Category(Name,ParentID) values(@a,0),(@b,0)",
                new SqliteParameter("@a", "a"), new SqliteParameter("@b", "b")));
            // The second statement fails, and the count below stays 2, so the 'c' row from the
            // same call is rolled back too.
            Assert.ThrowsAny<Exception>(() => SQLiteHelper.ExecuteNonQuery(ConnectionString,
                "insert into Category(Name,ParentID) values('c',0); insert into NoSuchTable values(1)"));
            // SQLite returns count(*) as a long, hence 2L.
            Assert.Equal(2L, SQLiteHelper.ExecuteScalar(ConnectionString, "select count(*) from Category"));

            using (var reader = SQLiteHelper.ExecuteReader(ConnectionString, "select Name from Category order by Name"))
                Assert.Equal(new[] { "a", "b" }, reader.ToList<CategoryInfo>().Select(c => c.Name));
            var set = SQLiteHelper.ExecuteDataSet(ConnectionString, "select * from Category where Name=@n", new SqliteParameter("@n", "b"));
            Assert.Equal("b", set.Tables[0].Rows.Cast<DataRow>().Single()["Name"]);

            for (int i = 0; i < 5; i++)
                DataProvider.InsertCategory(new CategoryInfo { Name = "x" + i, ParentID = 7 });
            int count;
            // Five rows match ParentID=7. With pages of 2, page 3 holds only the fifth name, x4,
            // while count reports all 5 matches.
            var page = SQLiteHelper.SelectPaging(ConnectionString, "Category", "Name", "ParentID=7", "Name", 2, 3, out count);
            Assert.Equal(5, count);
            Assert.Equal("x4", page.Rows.Cast<DataRow>().Single()["Name"]);
        }

        public class Row
        {
            public int Id { get; set; }
            public long? Size { get; set; }
            /// <summary>
            /// The default shows whether the mapper wrote the column at all.
            /// </summary>
            public string Note { get; set; } = "unset";
            public decimal Price { get; set; }
        }

        static IDataReader Reader()
        {
            var table = new DataTable();
            table.Columns.Add("ID", typeof(long));
            table.Columns.Add("SIZE", typeof(string));
            table.Columns.Add("note", typeof(string));
            table.Columns.Add("Price", typeof(string));
            // Every value except ID is a string that the mapper has to convert.
            table.Rows.Add(1L, "12", "", "2.50");
            table.Rows.Add(2L, DBNull.Value, "text", "3");
            return table.CreateDataReader();
        }

        [Fact]
        public void ReaderRowsBecomeModels()
        {
            var first = Reader().ToModel<Row>();
            Assert.Equal(1, first.Id);
            Assert.Equal(12L, first.Size);
            // The empty note in the first row is not written, so the default stays; the second
            // row's "text" is written.
            Assert.Equal("unset", first.Note);
            Assert.Equal(2.5m, first.Price);

            var rows = Reader().ToList<Row>();
            Assert.Equal(2, rows.Count);
            Assert.Null(rows[1].Size);
            Assert.Equal("text", rows[1].Note);
            // A reader with no rows maps to null.
            Assert.Null(new DataTable { Columns = { "ID" } }.CreateDataReader().ToModel<Row>());

            var reader = Reader();
            reader.Read();
            Assert.Equal("12", reader.GetString("SIZE"));
            // Named getters convert the string "12" to int and long and "2.50" to decimal, and on
            // DBNull the string and nullable getters give null.
            Assert.Equal(12, reader.GetInt32("SIZE"));
            Assert.Equal(1L, reader.GetInt64("ID"));
            Assert.Equal(2.50m, reader.GetDecimal("Price"));
            Assert.Equal(12L, reader.GetNullableInt64("SIZE"));
            reader.Read();
            Assert.Null(reader.GetString("SIZE"));
            Assert.Null(reader.GetNullableInt64("SIZE"));
        }
    }
}
