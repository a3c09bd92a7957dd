/*
 * Gives each test its own database and host: a temporary file is filled from the module's SQL
 * script, a user is granted the given rights, and an AppletHost is built over the src web root.
 * Dispose closes the database and deletes the file.
 */
using System;
using System.IO;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.CDR.CodeEnforcement.Tests
{
    /// <summary>A new SQLite file made from the module's schema, a user and a host.</summary>
    public sealed class TestSite : IDisposable
    {
        private readonly string m_strPath = Path.GetTempFileName();

        public TestSite(params object[] rights)
        {
            string strRoot = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binaries' folder until a parent holds src/CodeEnforcement.sql;
            // trimming '/' keeps GetDirectoryName from merely dropping a trailing separator.
            while (!File.Exists(Path.Combine(strRoot, "src", "CodeEnforcement.sql")))
                strRoot = Path.GetDirectoryName(strRoot.TrimEnd('/'));
            WebRoot = Path.Combine(strRoot, "src");
            Db = new DatabaseProvider(m_strPath);
            Db.RunScript(File.ReadAllText(Path.Combine(WebRoot, "CodeEnforcement.sql")));
            User = new User(Db).Grant(rights);
            Host = new AppletHost(WebRoot, User);
        }

        public string WebRoot { get; private set; }
        public DatabaseProvider Db { get; private set; }
        public User User { get; private set; }
        public AppletHost Host { get; private set; }

        /// <summary>The commands sent back from the given one on, one a line.</summary>
        public string Commands(int nFrom = 0)
        {
            // Pass the Host.Commands.Count taken before an action to get only the commands that
            // action sent.
            return string.Join("\n", Host.Commands.Skip(nFrom));
        }

        public object Scalar(string strSql, params object[] args)
        {
            object value = Db.Scalar(strSql, args);
            // SQL NULL comes back as DBNull and is turned into null so Assert.Null and
            // Assert.Equal can compare it.
            return value is DBNull ? null : value;
        }

        public void Dispose()
        {
            // The database is closed first so the file is no longer held open when it is deleted.
            Db.Dispose();
            File.Delete(m_strPath);
        }
    }
}
