/*
 * Records and reads usage counters in a MySQL database through one static SQLTools object shared
 * by every method. Connect must have succeeded before the query methods run: GetDomainFilters and
 * AddDomain return early when not connected, while the rest call _sqlTools directly. Counters
 * follow a read-then-write pattern. A SELECT checks whether the key row exists, the reader is
 * closed, and then an UPDATE adds one or an INSERT starts the row at 1. Text values pass through
 * EscapeValue before being joined into SQL strings, and results come back as string lists or
 * SQLRecordEntryDetail values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using was.network.database.sql;
using MySql.Data.MySqlClient;

namespace was.evtevo
    {
    /// <summary>
    /// One row of the qusage table as read back: visits, passed and failed come from vtotal,
    /// vpassed and vfailed.
    /// </summary>
    public struct SQLRecordEntryDetail
        {
        public string domain;
        public int visits;
        public int passed;
        public int failed;
        /// <summary>
        /// Filled only by GetAllDomainDetails and GetAllAdultDomainDetails, and only when the row's
        /// column 5 is not NULL; otherwise it stays false.
        /// </summary>
        public bool mature;
        }

    public class SQLOperations
        {
        /// <summary>
        /// Static, so every instance and every static method share this one connection object.
        /// </summary>
        private static was.network.database.sql.SQLTools _sqlTools;

        /// <summary>
        /// Creating an instance replaces the shared object with a fresh, unconnected one, so
        /// Connect must be called again afterwards.
        /// </summary>
        public SQLOperations()
            {
            _sqlTools = new SQLTools();
            }

        /// <summary>
        /// Returns at once if a connected object already exists; otherwise it builds a new one and
        /// reports SQLTools.Connect's result.
        /// </summary>
        public static bool Connect()
            {
            if (!(_sqlTools == null) && (_sqlTools.IsConnected == true))
                return true;

            _sqlTools = new SQLTools();
            // WAS_SQL_SERVER, WAS_SQL_USER and WAS_SQL_PASSWORD, when set, name the server and
            // the account in place of the defaults.
            string server = Environment.GetEnvironmentVariable("WAS_SQL_SERVER");
            string user = Environment.GetEnvironmentVariable("WAS_SQL_USER");
            string password = Environment.GetEnvironmentVariable("WAS_SQL_PASSWORD");
            _sqlTools.Server = string.IsNullOrEmpty(server) ? "203.0.113.10" : server;
            _sqlTools.Database = "usage_domains";
            _sqlTools.User = string.IsNullOrEmpty(user) ? "usage_user" : user;
            // Unlike server and user, the password falls back only when the variable is unset, so
            // a set but empty value is used as an empty password.
            _sqlTools.Password = password == null ? "<password>" : password;

            return _sqlTools.Connect();
            }

        /// <summary>
        /// On success the out list holds column 0 of each menu row in menuindex order, skipping
        /// NULL cells; it is empty, not null, when no rows match. On a null reader or an exception
        /// the list is null and the result is false.
        /// </summary>
        public static bool FetchDomainMenuList(out List<string> domains)
            {
            MySqlDataReader reader = null;
            List<string> list;
            string tsql;
            try
                {
                list = new List<string>();
                tsql = "SELECT domain FROM QAD WHERE menu=1 ORDER BY menuindex ASC";
                reader = _sqlTools.GetMySQLQueryReader(tsql);
                if (reader == null)
                    {
                    domains = null;
                    return false;
                    }

                if (reader.HasRows == true)
                    {
                    while (reader.Read() == true)
                        {
                        if (reader.IsDBNull(0) == false)
                            list.Add(reader.GetString(0));
                        }
                    }
                domains = list;
                reader.Close();
                return true;
                }
            catch (Exception ex)
                {
                Console.WriteLine(ex.ToString());
                domains = null;
                // The reader may be open when the exception was thrown, so it is closed here as
                // well.
                if (reader != null)
                    reader.Close();
                return false;
                }
            }

        /// <summary>
        /// Only increments an existing formatlog row; an unknown format is ignored rather than
        /// inserted.
        /// </summary>
        public static void UpdateFormatCount(string format)
            {
            string tsql;
            MySqlDataReader reader;

            tsql = "SELECT * FROM formatlog WHERE format='" + EscapeValue(format) + "'";
            reader = _sqlTools.GetMySQLQueryReader(tsql);
            if ((reader == null) || (reader.HasRows == false))
                {
                if (reader != null) reader.Close();
                }
            else
                {
                // The reader must be closed before the non-query runs on the same connection.
                if (reader != null) reader.Close();
                tsql = "UPDATE formatlog SET count=count+1 WHERE format='" + EscapeValue(format) + "'";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            }

        /// <summary>
        /// Returns one "col0:col1" string per QAD row, for example "example.org:x", and includes
        /// only rows whose second column is not NULL. Returns null when not connected, when the
        /// query fails or on an exception, and an empty list when the table is empty.
        /// </summary>
        public static List<string> GetDomainFilters()
            {
            List<string> entryList;
            MySqlDataReader reader;

            string tsql;

            if ((_sqlTools == null) || (_sqlTools.IsConnected == false))
                return null;

            entryList = new List<string>();

            reader = null;
            try
                {
                tsql = "SELECT * FROM QAD";

                reader = _sqlTools.GetMySQLQueryReader(tsql);
                if (reader == null) return null;

                string entry = "";
                if (reader.HasRows == true)
                    {
                    while (reader.Read() == true)
                        {
                        if (reader.IsDBNull(1) == false)
                            {
                            entry = reader.GetString(0) + ":" + reader.GetString(1);
                            entryList.Add(entry);
                            }
                        }
                    }
                reader.Close();
                return entryList;
                }
            catch (Exception ex)
                {
                Console.WriteLine(ex.ToString());
                if (reader != null)
                    reader.Close();
                return null;
                }
            }

        /// <summary>
        /// Normalizes the domain, then inserts it with vtotal 1 and zero pass and fail counts, or
        /// adds one to vtotal if it already exists.
        /// </summary>
        public static void AddDomain(string domain)
            {
            string tsql;
            string tdomain;

            if ((_sqlTools == null) || (_sqlTools.IsConnected == false))
                return;

            tdomain = domain.Replace("http://", "").Replace("https://", "").Replace("www.", "").ToLower();
            if (IsDomainPresentInUsageTable(tdomain) == false)
                {
                tsql = "INSERT into qusage (domain, vtotal, vfailed, vpassed ) values ('" + EscapeValue(tdomain) + "',1,0,0)";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            else
                {
                UpdateDomainVisitCount(tdomain);
                }
            }

        /// <summary>
        /// Like the two methods below, this does nothing when the domain has no qusage row, so
        /// callers should run AddDomain first.
        /// </summary>
        public static void UpdateDomainPassedCount(string domain)
            {
            string tsql;
            if (IsDomainPresentInUsageTable(domain) == true)
                {
                tsql = "UPDATE qusage SET vpassed=vpassed+1 WHERE domain='" + EscapeValue(domain) + "'";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            }

        public static void UpdateDomainFailedCount(string domain)
            {
            string tsql;
            if (IsDomainPresentInUsageTable(domain) == true)
                {
                tsql = "UPDATE qusage SET vfailed=vfailed+1 WHERE domain='" + EscapeValue(domain) + "'";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            }

        public static void UpdateDomainVisitCount(string domain)
            {
            string tsql;

            if (IsDomainPresentInUsageTable(domain) == true)
                {
                tsql = "UPDATE qusage SET vtotal=vtotal+1 WHERE domain='" + EscapeValue(domain) + "'";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            }

        public static string DomainFromURL(string url)
            {
            string [] sa;
            string domain = url.ToLower().Replace("http://", "").Replace("https://", "").Replace("www.","");
            // The test is > 0, so a "/" at position 0 is kept and the string is not cut.
            if (domain.IndexOf("/") > 0)
                domain = domain.Substring(0, domain.IndexOf("/"));

            sa = domain.Split('.');
            if (sa.Length > 2)
                {
                domain = sa[sa.Length - 2] + "." + sa[sa.Length - 1];
                }
            domain = domain.Trim();
            return domain;
            }

        /// <summary>
        /// Instance method, unlike the others. When no row matches, it returns a default value with
        /// a null domain and zero counts.
        /// </summary>
        public SQLRecordEntryDetail GetDomainDetails(string domain)
            {
            SQLRecordEntryDetail entryDetail;
            entryDetail = new SQLRecordEntryDetail();

            string tsql = "SELECT * FROM qusage WHERE domain='" + EscapeValue(domain) + "'";

            MySqlDataReader reader = _sqlTools.GetMySQLQueryReader(tsql);
            if ((reader == null) || (reader.HasRows == false))
                {
                if (reader != null) reader.Close();
                return entryDetail;
                }
            while (reader.Read() == true)
                {
                // Stored names may hold '©' where a dot belongs, so they are mapped back before
                // comparing case-insensitively with the request.
                if (reader.GetString(0).ToLower().Replace('©', '.') == domain.ToLower())
                    {
                    entryDetail.domain = reader.GetString("domain").ToLower().Replace('©', '.');
                    entryDetail.failed = reader.GetInt32("vfailed");
                    entryDetail.passed = reader.GetInt32("vpassed");
                    entryDetail.visits = reader.GetInt32("vtotal");
                    reader.Close();
                    return entryDetail;
                    }
                }
            if (reader != null) reader.Close();
            return entryDetail;
            }

        /// <summary>
        /// Unlike UpdateFormatCount, an unseen method gets a new row with count 1.
        /// </summary>
        public static void UpdateConnectCountType(string connectionMethod)
            {
            string tsql;

            tsql = "SELECT * FROM connectmethod WHERE method='" + EscapeValue(connectionMethod) + "'";
            MySqlDataReader reader = _sqlTools.GetMySQLQueryReader(tsql);
            if ((reader == null) || (reader.HasRows == false))
                {
                if (reader != null) reader.Close();
                tsql = "INSERT into connectmethod (method, count ) values ('" + EscapeValue(connectionMethod) + "',1)";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            else
                {
                if (reader != null) reader.Close();
                tsql = "UPDATE connectmethod SET count=count+1 WHERE method='" + EscapeValue(connectionMethod) + "'";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            if (reader != null) reader.Close();
            }

        /// <summary>
        /// Returns null, not an empty list, when the query fails or no row has display=1.
        /// </summary>
        public static List<SQLRecordEntryDetail> GetAllDomainDetails()
            {
            string tsql = "SELECT * FROM qusage WHERE display=1 ORDER BY domain ASC ";

            MySqlDataReader reader = _sqlTools.GetMySQLQueryReader(tsql);
            if ((reader == null) || (reader.HasRows == false))
                {
                if (reader != null) reader.Close();
                return null;
                }

            List<SQLRecordEntryDetail> entryDetailList;
            entryDetailList = new List<SQLRecordEntryDetail>();
            while (reader.Read() == true)
                {
                SQLRecordEntryDetail entryDetail;
                entryDetail = new SQLRecordEntryDetail();
                entryDetail.domain = reader.GetString("domain").ToLower().Replace('©', '.');
                entryDetail.failed = reader.GetInt32("vfailed");
                entryDetail.passed = reader.GetInt32("vpassed");
                entryDetail.visits = reader.GetInt32("vtotal");
                
                // Column 5 is checked by position for NULL before "mature" is read by name, so
                // this relies on mature being the sixth column.
                if (reader.IsDBNull(5) == false)
                    entryDetail.mature = (reader.GetInt32("mature") == 1) ? true : false;

                entryDetailList.Add(entryDetail);
                }
            if (reader != null) reader.Close();
            return entryDetailList;
            }

        /// <summary>
        /// Same as GetAllDomainDetails, but selects rows flagged maturedisplay=1.
        /// </summary>
        public static List<SQLRecordEntryDetail> GetAllAdultDomainDetails()
            {

            string tsql = "SELECT * FROM qusage WHERE maturedisplay=1 ORDER BY domain ASC ";

            MySqlDataReader reader = _sqlTools.GetMySQLQueryReader(tsql);
            if ((reader == null) || (reader.HasRows == false))
                {
                if (reader != null) reader.Close();
                return null;
                }

            List<SQLRecordEntryDetail> entryDetailList;
            entryDetailList = new List<SQLRecordEntryDetail>();
            while (reader.Read() == true)
                {
                SQLRecordEntryDetail entryDetail;
                entryDetail = new SQLRecordEntryDetail();
                entryDetail.domain = reader.GetString("domain").ToLower().Replace('©', '.');
                entryDetail.failed = reader.GetInt32("vfailed");
                entryDetail.passed = reader.GetInt32("vpassed");
                entryDetail.visits = reader.GetInt32("vtotal");

                if (reader.IsDBNull(5) == false)
                    entryDetail.mature = (reader.GetInt32("mature") == 1) ? true : false;

                entryDetailList.Add(entryDetail);
                }
            if (reader != null) reader.Close();
            return entryDetailList;
            }

        public static void Disconnect()
            {
            if ((_sqlTools != null) && (_sqlTools.IsConnected == true))
                {
                _sqlTools.Disconnect();
                }
            }

        /// <summary>
        /// The SQL filter is followed by a client-side check on column 0, lowercased and with '©'
        /// mapped to '.', so a row counts only if that normalized value equals the lowercased
        /// argument.
        /// </summary>
        private static bool IsDomainPresentInUsageTable(string domain)
            {
            string tsql;
            string storedDomain;

            tsql = "SELECT * FROM qusage WHERE domain='" + EscapeValue(domain) + "'";
            MySqlDataReader reader = _sqlTools.GetMySQLQueryReader(tsql);
            if ((reader == null) || (reader.HasRows == false))
                {
                if (reader != null) reader.Close();
                return false;
                }
            while (reader.Read() == true)
                {
                storedDomain = reader.GetString(0).ToLower().Replace('©', '.');
                if (storedDomain == domain.ToLower())
                    {
                    reader.Close();
                    return true;
                    }
                }

            reader.Close();
            return false;
            }

        /// <summary>
        /// A null input stays null; joined into a quoted SQL literal, it produces the empty string
        /// ''.
        /// </summary>
        private static string EscapeValue(string value)
            {
            if (value == null)
                return null;
            return MySqlHelper.EscapeString(value);
            }

        /// <summary>
        /// Keys the row by the month number alone, with no year. For example, any March adds to the
        /// row "3", and the first call in a month with no row inserts it with count 1.
        /// </summary>
        public static void UpdateHDX4InstallCount()
            {
            string tsql;

            string month = DateTime.Now.Month.ToString().ToLower();
                

            tsql = "SELECT * FROM HDX4Record WHERE month='" + month + "'";
            MySqlDataReader reader = _sqlTools.GetMySQLQueryReader(tsql);
            if ((reader == null) || (reader.HasRows == false))
                {
                if (reader != null) reader.Close();
                tsql = "INSERT into HDX4Record (month, count ) values ('" + month + "',1)";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            else
                {
                if (reader != null) reader.Close();
                tsql = "UPDATE HDX4Record SET count=count+1 WHERE month='" + month + "'";
                _sqlTools.PerformMySqlExecuteNonQuery(tsql);
                }
            }
        }
    }
