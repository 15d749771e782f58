/*
 * Reads and changes rows of the Category table in one SQLite file under the application's base
 * directory, through the static SQLiteHelper methods. Read methods build their SQL and share
 * GetItems, which maps the reader's rows to objects; write methods call ExecuteNonQuery or
 * ExecuteScalar, each on its own connection.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System;
using Mono.Data.Sqlite;

namespace QuariTix.Law
{
	public class DataProvider
	{
		static readonly string connectionString = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "\\db\\law.db";
		
		public static List<CategoryInfo> GetCategories(int  parentID)
		{
			string strSQL = string.Format("select * from MAIN.[Category] where parentID={0}",parentID);
			return GetItems<CategoryInfo>(strSQL);
		}

		public static CategoryInfo GetCategoryByID(int id)
		{
			string strSQL = string.Format("select * from MAIN.[Category] where ID={0}", id);
			var list = GetItems<CategoryInfo>(strSQL);
			// Returns null when no row has the given ID, else the first row read.
			return list.Count > 0 ? list[0] : null;
		}

		public static List<CategoryInfo> GetAllCategories()
		{
			string strSQL = "select * from MAIN.[Category]";
			return GetItems<CategoryInfo>(strSQL);
		}

		public static void DeleteCategory(int ID)
		{
			string strSQL = string.Format("delete from MAIN.[Category] where ID={0}", ID);
			
			SQLiteHelper.ExecuteNonQuery(connectionString, strSQL);
		}

		public static void InsertCategory(CategoryInfo category)
		{
			// The insert and the rowid query run as one command, so ExecuteScalar yields the new
			// row's ID, which is written back into category.ID; a null Name is stored as an empty
			// string.
			string strSQL = string.Format("Insert into Category(Name,ParentID) values(@Name,{0});SELECT last_insert_rowid();", category.ParentID);
			var ret = SQLiteHelper.ExecuteScalar(connectionString, strSQL, new SqliteParameter("@Name", category.Name ?? string.Empty));
			category.ID = int.Parse(ret.ToString());
		}

		public static void UpdateCategory(CategoryInfo category)
		{
			string strSQL = string.Format("Update Category set Name=@Name where ID={0};", category.ID);
			SQLiteHelper.ExecuteNonQuery(connectionString, strSQL, new SqliteParameter("@Name", category.Name ?? string.Empty));
		}
		public static List<T> GetItems<T>(string sql)
		{
			try
			{
				// Disposing the reader also closes its connection, since ExecuteReader runs the
				// command with CommandBehavior.CloseConnection.
				using(var reader = SQLiteHelper.ExecuteReader(connectionString,sql))
				{
					return reader.ToList<T>();
				}
			}
			catch (Exception ex)
			{
				// The error goes to debug output and on to the caller, so a failed query is not
				// taken for one that returned no rows.
				Debug.WriteLine(ex.Message);
				throw;
			}
		}
	}
}
