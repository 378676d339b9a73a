/*
 * Each test gets its own temporary database file. The constructor points the static SqliteTools at
 * it and creates the LogMessage table from the script next to the test assembly; Dispose closes
 * the file and deletes it. The tests cover SqliteModel's Insert, Update and Delte, NULL columns,
 * ExecuteReader's column mapping, and TableExist and ViewExist.
 */
using DataBridge.DbProcess;
using DataBridge.Models;
using DataBridge.TaskFailed;
using System;
using System.IO;
using Xunit;

namespace DataBridge.Tests
{
    /// <summary>
    /// Update and Delte find the row by these two marked properties. The second test shows that a
    /// row inserted with no station is found by an object with the same takenAt and no station.
    /// </summary>
    public class Reading : SqliteModel
    {
        [UpdateWhere, DeleteWhere]
        public string station { get; set; }
        [UpdateWhere, DeleteWhere]
        public DateTime takenAt { get; set; }
        public string value { get; set; }
    }

    public class SqliteToolsTests : IDisposable
    {
        readonly string path = Path.GetTempFileName();

        public SqliteToolsTests()
        {
            SqliteTools.Init(path);
            // The script has to be copied to the output folder under DbProcess, or reading it
            // throws.
            SqliteTools.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DbProcess", "LogMessage.sql")));
        }

        public void Dispose()
        {
            SqliteTools.Close();
            File.Delete(path);
        }

        [Fact]
        public void LogMessageInsertUpdateDelete()
        {
            Assert.True(new LogMessage("开始", Models.Enum.ExceptionLevel.Warning) { taskId = "t1" }.Insert());
            var row = SqliteTools.GetDataTable("select * from LogMessage").Rows[0];
            Assert.Equal("开始", row["description"]);
            // The level is stored as the enum's name, not its number.
            Assert.Equal("Warning", row["level"]);

            // A new object carrying only the id read back from the insert is enough to update that
            // row's description.
            var log = new LogMessage("结束") { id = Convert.ToInt32(row["id"]), taskId = "t1" };
            Assert.True(log.Update());
            // The taskId is passed as a parameter instead of being built into the query text.
            Assert.Equal("结束", SqliteTools.GetDataTable("select description from LogMessage where taskId = @t", new System.Data.SQLite.SQLiteParameter("@t", "t1")).Rows[0][0]);

            Assert.True(log.Delte());
            Assert.Equal(0, SqliteTools.GetDataTable("select * from LogMessage").Rows.Count);
        }

        [Fact]
        public void NullValuesAndSeveralWhereProperties()
        {
            SqliteTools.ExecuteNonQuery("create table Reading (id INTEGER PRIMARY KEY AUTOINCREMENT, station TEXT, takenAt TEXT, value TEXT)");
            var takenAt = new DateTime(2026, 12, 14, 8, 30, 0);
            Assert.True(new Reading { takenAt = takenAt, value = "1" }.Insert());
            // A null property is stored as a NULL column, read back as DBNull.Value.
            Assert.Equal(DBNull.Value, SqliteTools.GetDataTable("select station from Reading").Rows[0][0]);

            var reading = new Reading { takenAt = takenAt, value = "2" };
            Assert.True(reading.Update());
            Assert.Equal("2", SqliteTools.GetDataTable("select value from Reading").Rows[0][0]);
            Assert.True(reading.Delte());
            Assert.Equal(0, SqliteTools.GetDataTable("select * from Reading").Rows.Count);
        }

        [Fact]
        public void ExecuteReaderFillsOnlyReturnedColumns()
        {
            new LogMessage("拷贝失败", Models.Enum.ExceptionLevel.Error).Insert();
            // Aliasing level as taskId shows columns are mapped by their returned names. level,
            // which is not returned, keeps the "1" that a new TaskFailedInfo has, and fileFolder
            // stays null.
            var info = SqliteTools.ExecuteReader<TaskFailedInfo>("select description, level as taskId from LogMessage")[0];
            Assert.Equal("拷贝失败", info.description);
            Assert.Equal("Error", info.taskId);
            Assert.Equal("1", info.level);
            Assert.Null(info.fileFolder);
        }

        [Fact]
        public void TableAndViewExist()
        {
            // TableExist must report only tables and ViewExist only views, so each is false for
            // the other kind.
            SqliteTools.ExecuteNonQuery("create view LogView as select description from LogMessage");
            Assert.True(SqliteTools.TableExist("LogMessage"));
            Assert.False(SqliteTools.TableExist("LogView"));
            Assert.True(SqliteTools.ViewExist("LogView"));
            Assert.False(SqliteTools.ViewExist("LogMessage"));
        }
    }
}
