/*
 * Maps rows from an IDataReader onto instances of T by reflection, and adds typed getters that
 * read one column by name. ToModel and ToList share the same steps: lower-case the column names,
 * create T, and for each public instance property whose lower-cased name is a column, convert the
 * value with HackType and set it, skipping nulls. Both dispose the reader they are given, so the
 * caller cannot use it afterwards. The getters do not advance the reader, so the caller must call
 * Read first.
 */
using System;
using System.Data;
using System.Reflection;

using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace QuariTix.Law
{
    /// <summary>
    /// DataReader和实体类之间的转换，Dapper里的功能。放在这里是为了取代.NET2以前的DataTableExtension方法。
    /// </summary>
    public static class DataReaderExtensions
    {
        /// <summary>
        /// DataReader转换成实体类
        /// </summary>
        /// <typeparam name="T">实体类</typeparam>
        /// <param name="dr">DataReader</param>
        /// <returns></returns>
        public static T ToModel<T>(this IDataReader dr)
        {
            // The reader is disposed on every path, including when no row is found.
            using (dr)
            {
                // Only the first row is mapped; any further rows are ignored.
                if (dr.Read())
                {
                    #region 读取列名
                    // Lower-casing the names makes matching case-insensitive: a property UserId
                    // matches a column USERID.
                    List<string> names = new List<string>(dr.FieldCount);
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        names.Add(dr.GetName(i).ToLower());
                    }
                    #endregion
                    // T needs a public parameterless constructor, otherwise CreateInstance throws.
                    T item = Activator.CreateInstance<T>();
                    #region 填充属性值
                    foreach (PropertyInfo property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
                    {
                        if (names.Contains(property.Name.ToLower()))
                        {
                            // DBNull and values whose text is empty are skipped, so a string
                            // property keeps its default when the column holds "".
                            if (!IsNullOrDBNull(dr[property.Name]))
                            {
                                // The value is converted to the property type first, because
                                // SetValue throws when the boxed type differs, for example a long
                                // column on an int property.
                                property.SetValue(item, HackType(dr[property.Name], property.PropertyType), null);
                            }
                        }
                    }
                    #endregion
                    return item;
                }
            }
            // Reached when the result has no rows: null for reference types, zero values for
            // structs.
            return default(T);
        }

        /// <summary>
        /// DataReader转泛型类
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dr"></param>
        /// <returns></returns>
        public static List<T> ToList<T>(this IDataReader dr)
        {
            // Column names are read once before the loop, since they are the same for every row.
            using (dr)
            {
                #region 读取列名
                List<string> names = new List<string>(dr.FieldCount);
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    names.Add(dr.GetName(i).ToLower());
                }
                #endregion
                var list = new List<T>();
                // An empty result yields an empty list, not null.
                while (dr.Read())
                {
                    var item = Activator.CreateInstance<T>();
                    #region 填充属性值
                    foreach (PropertyInfo property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
                    {
                        if (names.Contains(property.Name.ToLower()))
                        {
                            if (!IsNullOrDBNull(dr[property.Name]))
                            {
                                property.SetValue(item, HackType(dr[property.Name], property.PropertyType), null);
                            }
                        }
                    }
                    #endregion
                    list.Add(item);
                }
                return list;
            }
        }

        /// <summary>
        /// 替换类型
        /// </summary>
        /// <param name="value">需要进行转换的数据</param>
        /// <param name="conversionType">转换的目标类型</param>
        /// <returns></returns>
        private static object HackType(object value, Type conversionType)
        {
            // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used
            // instead: for an int? property and a value of 5L, the target becomes int and the
            // result is a boxed 5, which SetValue accepts for int?.
            if (conversionType.IsGenericType && conversionType.GetGenericTypeDefinition().Equals(typeof(System.Nullable<>)))
            {
                if (value == null)
                {
                    return null;
                }
                System.ComponentModel.NullableConverter nullableConverter = new System.ComponentModel.NullableConverter(conversionType);
                conversionType = nullableConverter.UnderlyingType;
            }
            return Convert.ChangeType(value, conversionType);
        }

        private static bool IsNullOrDBNull(object obj)
        {
            // obj.ToString() turns values such as 0 into "0", so only DBNull or empty text counts
            // as missing.
            return obj is DBNull || string.IsNullOrEmpty(obj.ToString());
        }

        #region data reader helpers

        public static string GetString(this IDataReader reader, string columnName)
        {
            object value = reader[columnName];
            // DBNull becomes null; any other value must already be a string, or the cast throws.
            if (value == DBNull.Value)
            {
                return null;
            }
            return (string)value;
        }

        public static int GetInt32(this IDataReader reader, string columnName)
        {
            object value = reader[columnName];
            // With the invariant culture, a string such as "42" parses the same way on every
            // machine.
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static long GetInt64(this IDataReader reader, string columnName)
        {
            object value = reader[columnName];
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static long? GetNullableInt64(this IDataReader reader, string columnName)
        {
            object value = reader[columnName];
            // DBNull maps to a null long?, while GetInt64 has no null case.
            if (value == DBNull.Value)
            {
                return default(long?);
            }
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static decimal GetDecimal(this IDataReader reader, string columnName)
        {
            object value = reader[columnName];
            // With the invariant culture, the text "1.5" reads as 1.5 whatever the current
            // culture's decimal separator.
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
