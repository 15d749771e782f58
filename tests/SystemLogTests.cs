/*
 * Writes, reads, pages and deletes log rows through the configured provider against a live SQL
 * Server, and checks that calling a stored procedure the server does not define raises
 * SqlException. The first test starts by deleting every entry older than a far-future date, so its
 * counts depend only on the five rows it inserts.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Garlebex.Share.Logging;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs against the SQL Server stand-in that tests/run starts on the port of Tests.dll.config.
    /// </summary>
    public class SystemLogTests
    {
        static SystemLog Entry(DateTime time, SystemLogType type, string content)
        {
            // Source, machine and category are fixed, so only time, type and content vary between
            // entries.
            return new SystemLog { Source = "Tests", Type = type, Time = time, MachineName = "host-1", Category = "法律", Content = content };
        }

        [Fact]
        public void LogsAreWrittenReadPagedAndDeleted()
        {
            var log = SystemLogProvider.Instance;
            var day1 = new DateTime(2026, 11, 3);
            var day2 = new DateTime(2026, 11, 17);
            log.DeleteOldSystemLog(new DateTime(2100, 1, 1));

            log.InsertSystemLog(Entry(day1.AddHours(9), SystemLogType.Information, "started"));
            log.InsertSystemLog(Entry(day2.AddHours(8.5), SystemLogType.Warning, "索引已重建"));
            log.InsertSystemLog(Entry(day2.AddHours(23).AddMinutes(59).AddSeconds(59), SystemLogType.Error, "failed"));
            log.InsertSystemLog(Entry(day2.AddDays(1), SystemLogType.Information, "next day"));
            log.InsertSystemLog(Entry(new DateTime(2026, 12, 1), SystemLogType.Information, "next month"));

            int rowCount;
            // A midday time selects that whole day: the two day2 rows, not the next-day row. With
            // true they come newest first, and rowCount is 2.
            var logs = log.GetSystemLogs(day2.AddHours(12), 1, 10, true, out rowCount);
            Assert.Equal(2, rowCount);
            Assert.Equal(new[] { "failed", "索引已重建" }, logs.Select(l => l.Content));
            var first = logs[1];
            Assert.Equal(new object[] { "Tests", SystemLogType.Warning, day2.AddHours(8.5), "host-1", "法律" },
                new object[] { first.Source, first.Type, first.Time, first.MachineName, first.Category });
            // The later insert has the higher ID.
            Assert.True(logs[0].ID > first.ID);

            // Page 2 of size 1 in ascending order is the earlier day2 entry; with false as the
            // fourth argument, rowCount comes back as 0.
            var page2 = log.GetSystemLogs(day2, 2, 1, false, out rowCount);
            Assert.Equal(0, rowCount);
            Assert.Equal("索引已重建", page2.Single().Content);

            // The dates returned are those with entries in the given date's month. The next-month
            // row is left out, and in the later call a date after day2 still appears.
            Assert.Equal(new[] { day1, day2, day2.AddDays(1) }, log.GetExistLogDates(day2.AddDays(5)));

            // Removes entries before day2: the day1 row goes and the day2 rows stay.
            log.DeleteOldSystemLog(day2);
            Assert.Empty(log.GetSystemLogs(day1, 1, 10, true, out rowCount));
            Assert.Equal(new[] { day2, day2.AddDays(1) }, log.GetExistLogDates(day2));
        }

        [Fact]
        public void AProcedureTheServerLacksRaisesSqlException()
        {
            var provider = (SqlSystemLogProvider)SystemLogProvider.Instance;
            using (var connection = new SqlConnection(provider.ConnectionString))
            {
                var command = new SqlCommand("SystemLog_Missing", connection) { CommandType = System.Data.CommandType.StoredProcedure };
                connection.Open();
                // The connection opens normally; the failure comes only when the undefined
                // procedure is executed.
                Assert.Throws<SqlException>(() => command.ExecuteNonQuery());
            }
        }
    }
}
