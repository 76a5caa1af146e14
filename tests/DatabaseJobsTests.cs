/*
 * Exercises the static SQLOperations helpers and DomainURLCriteria against a live MariaDB and
 * checks the results through a separate direct connection. The constructor empties the five tables
 * the code writes, then drops and reopens SQLOperations' connection, so neither rows nor
 * connection state carry over between tests. Dispose drops both connections again. The last test
 * points WAS_SQL_SERVER at an address with no server to show the fallback to a local criteria
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MySql.Data.MySqlClient;
using was.evtevo;
using was.evtevo.processpanel;
using Xunit;

namespace was.tests
{
    /// <summary>
    /// Runs against the MariaDB that the test command starts; WAS_SQL_SERVER points the code at it.
    /// </summary>
    public class DatabaseJobsTests : IDisposable
    {
        private readonly MySqlConnection _db;

        public DatabaseJobsTests()
        {
            // The server comes from the same environment variable the code under test reads, so
            // both connections reach one database.
            _db = new MySqlConnection("Server=" + Environment.GetEnvironmentVariable("WAS_SQL_SERVER")
                + ";Database=usage_domains;Uid=usage_user;Pwd=<password>");
            _db.Open();
            foreach (string table in new string[] { "QAD", "qusage", "formatlog", "connectmethod", "HDX4Record" })
                Execute("DELETE FROM " + table);
            // Disconnecting before Connect replaces whatever connection an earlier test left
            // behind; if Connect then fails, the test stops here.
            SQLOperations.Disconnect();
            Assert.True(SQLOperations.Connect());
        }

        public void Dispose()
        {
            SQLOperations.Disconnect();
            _db.Close();
        }

        private object Execute(string sql, params object[] values)
        {
            MySqlCommand command = new MySqlCommand(sql, _db);
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// Inserts a row with 3 visits, 2 failed and 1 passed; display, mature and maturedisplay
        /// decide which lists show it, and DBNull.Value stores NULL for mature.
        /// </summary>
        private void AddUsage(string domain, int display, object mature, int matureDisplay)
        {
            Execute("INSERT INTO qusage (domain, vtotal, vfailed, vpassed, display, mature, maturedisplay) VALUES (@p0, 3, 2, 1, @p1, @p2, @p3)",
                domain, display, mature, matureDisplay);
        }

        [Fact]
        public void DomainVisitsAndOutcomesAreCounted()
        {
            SQLOperations operations = new SQLOperations();
            Assert.True(SQLOperations.Connect());
            // Scheme, www and letter case are dropped, so both calls count as visits to
            // example.com and visits ends at 2.
            SQLOperations.AddDomain("http://www.Example.com");
            SQLOperations.AddDomain("https://www.Example.com");
            SQLOperations.UpdateDomainPassedCount("example.com");
            SQLOperations.UpdateDomainFailedCount("example.com");
            SQLOperations.UpdateDomainFailedCount("example.com");
            // Counting a domain that was never added creates no row, so its lookup below comes
            // back with a null domain.
            SQLOperations.UpdateDomainPassedCount("never-added.com");

            SQLRecordEntryDetail detail = operations.GetDomainDetails("example.com");
            Assert.Equal("example.com", detail.domain);
            Assert.Equal(2, detail.visits);
            Assert.Equal(1, detail.passed);
            Assert.Equal(2, detail.failed);
            Assert.Null(operations.GetDomainDetails("never-added.com").domain);
        }

        [Fact]
        public void DomainListsHoldOnlyTheirFlaggedRowsInOrder()
        {
            // Stored with '©' for its dot, it is listed with the dot.
            AddUsage("b©com", 1, 1, 0);
            AddUsage("a.com", 1, DBNull.Value, 1);
            AddUsage("c.com", 0, 0, 1);

            // Only rows with display 1 are listed, in domain order: c.com has display 0 and is
            // left out, a.com comes before b.com, and a.com's NULL mature reads as false.
            List<SQLRecordEntryDetail> shown = SQLOperations.GetAllDomainDetails();
            Assert.Equal(new string[] { "a.com", "b.com" }, shown.ConvertAll(d => d.domain).ToArray());
            Assert.False(shown[0].mature);
            Assert.True(shown[1].mature);
            Assert.Equal(3, shown[1].visits);
            Assert.Equal(2, shown[1].failed);
            Assert.Equal(1, shown[1].passed);

            // This list keys on maturedisplay instead, which a.com and c.com have set and b.com
            // does not.
            List<SQLRecordEntryDetail> adult = SQLOperations.GetAllAdultDomainDetails();
            Assert.Equal(new string[] { "a.com", "c.com" }, adult.ConvertAll(d => d.domain).ToArray());

            // The menu list takes rows with menu 1 in menuindex order, so first.com precedes
            // second.com although it was inserted after it, and hidden.com is dropped.
            Execute("INSERT INTO QAD (domain, menu, menuindex) VALUES ('second.com', 1, 2), ('first.com', 1, 1), ('hidden.com', 0, 0)");
            List<string> menu;
            Assert.True(SQLOperations.FetchDomainMenuList(out menu));
            Assert.Equal(new string[] { "first.com", "second.com" }, menu.ToArray());
        }

        [Fact]
        public void CountersInsertOrCountAsTheirRulesSay()
        {
            // The first call creates the row and the second increments it, giving 2.
            SQLOperations.UpdateConnectCountType("WIRELESS");
            SQLOperations.UpdateConnectCountType("WIRELESS");
            Assert.Equal(2, Convert.ToInt32(Execute("SELECT count FROM connectmethod WHERE method=@p0", "WIRELESS")));

            // Formats are counted only where a row already exists: wmv, seeded at 0, goes to 1,
            // while mp3 gets no row at all.
            Execute("INSERT INTO formatlog (format, count) VALUES (@p0, 0)", "wmv");
            SQLOperations.UpdateFormatCount("wmv");
            SQLOperations.UpdateFormatCount("mp3");
            Assert.Equal(1, Convert.ToInt32(Execute("SELECT count FROM formatlog WHERE format=@p0", "wmv")));
            Assert.Equal(0, Convert.ToInt32(Execute("SELECT COUNT(*) FROM formatlog WHERE format=@p0", "mp3")));

            // Install counts are kept per month, keyed by the current month number as text; two
            // calls leave 2.
            SQLOperations.UpdateHDX4InstallCount();
            SQLOperations.UpdateHDX4InstallCount();
            Assert.Equal(2, Convert.ToInt32(Execute("SELECT count FROM HDX4Record WHERE month=@p0", DateTime.Now.Month.ToString())));
        }

        [Fact]
        public void EmptyListsLeaveTheConnectionUsable()
        {
            // With no rows these return null, not an empty list, and the insert that follows shows
            // the connection still works after the empty reads.
            Assert.Null(SQLOperations.GetAllDomainDetails());
            Assert.Null(SQLOperations.GetAllAdultDomainDetails());
            SQLOperations.AddDomain("http://www.example.com");
            Assert.Equal(1, Convert.ToInt32(Execute("SELECT vtotal FROM qusage WHERE domain=@p0", "example.com")));
        }

        [Fact]
        public void DomainFromURLKeepsTheLastTwoLabels()
        {
            Assert.Equal("example.com", SQLOperations.DomainFromURL("http://www.videos.Example.com/watch/clip.flv"));
            Assert.Equal("example.com", SQLOperations.DomainFromURL("https://www.example.com/watch"));
        }

        [Fact]
        public void DomainCriteriaComeFromTheDatabase()
        {
            // A domain listed twice, in another case, keeps its later strings.
            Execute("INSERT INTO QAD (domain, mustcontain) VALUES (@p0, @p1), (@p2, @p3), (@p4, NULL)", "Example.com", "old.", "example.com", "cdn.,media.", "other.org");

            DomainURLCriteria criteria = new DomainURLCriteria();
            // other.org has NULL mustcontain and is left out, and the two spellings of example.com
            // make one lower-case entry.
            Assert.Equal(new string[] { "example.com" }, criteria.GetDomains());
            Assert.Equal(new string[] { "cdn.", "media." }, criteria.GetURLMustContainString("www.example.com"));
            Assert.Null(criteria.GetURLMustContainString("www.other.org"));
        }

        [Fact]
        public void DomainCriteriaFallBackToTheFileWhenNoServerAnswers()
        {
            string saved = Environment.GetEnvironmentVariable("WAS_SQL_SERVER");
            // The fallback file sits beside the assembly that holds DomainURLCriteria; each of its
            // lines is a domain, a colon, then comma-separated strings.
            string file = Path.Combine(Path.GetDirectoryName(typeof(DomainURLCriteria).Assembly.Location), "domain_criteria");
            File.WriteAllLines(file, new string[] { "site.com:a.site,b.site", "malformed line", "after.com:c.after" });
            try
            {
                // Dropping the open connection forces the criteria to connect afresh and so meet
                // the dead address.
                SQLOperations.Disconnect();
                // Nothing listens there.
                Environment.SetEnvironmentVariable("WAS_SQL_SERVER", "127.0.0.2");

                DomainURLCriteria criteria = new DomainURLCriteria();
                // Reading stops at the first line without a colon, so after.com, which follows it,
                // is never loaded.
                Assert.Equal(new string[] { "site.com" }, criteria.GetDomains());
                Assert.Equal(new string[] { "a.site", "b.site" }, criteria.GetURLMustContainString("site.com"));
                Assert.Null(criteria.GetURLMustContainString("after.com"));
            }
            finally
            {
                // Restores the variable and removes the file, so Dispose and later tests see the
                // real server again.
                Environment.SetEnvironmentVariable("WAS_SQL_SERVER", saved);
                File.Delete(file);
            }
        }
    }
}
