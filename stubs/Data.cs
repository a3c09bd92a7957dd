// Stand-in for the Welririx framework (Welririx.Core.Data): the database provider over one SQLite
// file, restrictions by common id turned into parameterised SQL, schemas and data sources.
// Not the maker's code; written from the module's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
    /// <summary>What the database says of one table: its columns, key, foreign keys and unique sets.</summary>
    public class TableInfo
    {
        public string Name;
        public List<string> Columns = new List<string>();
        public string Key;
        public Dictionary<string, string> ForeignKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public List<string[]> UniqueSets = new List<string[]>();
    }

    /// <summary>
    /// One SQLite file with one connection; the transaction on it is shared by every component of
    /// the users that hold this provider. Nested BeginTransaction calls join the open one.
    /// </summary>
    public class DatabaseProvider : IDisposable
    {
        private readonly SqliteConnection m_connection;
        private SqliteTransaction m_transaction;
        private int m_nDepth;
        private readonly Dictionary<string, TableInfo> m_tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);

        public DatabaseProvider(string strPath)
        {
            m_connection = new SqliteConnection("Data Source=" + strPath);
            m_connection.Open();
        }

        /// <summary>Runs a script of statements, such as the schema.</summary>
        public void RunScript(string strSql)
        {
            using (SqliteCommand cmd = m_connection.CreateCommand())
            {
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
            }
            m_tables.Clear();
        }

        public SqliteCommand Command(string strSql, IList<object> parameters)
        {
            SqliteCommand cmd = m_connection.CreateCommand();
            cmd.CommandText = strSql;
            cmd.Transaction = m_transaction;
            for (int i = 0; i < parameters.Count; i++)
                cmd.Parameters.AddWithValue("@p" + i, ToDb(parameters[i]));
            return cmd;
        }

        public int Execute(string strSql, params object[] parameters)
        {
            using (SqliteCommand cmd = Command(strSql, parameters))
                return cmd.ExecuteNonQuery();
        }

        public DataTable Query(string strSql, IList<object> parameters)
        {
            DataTable dt = new DataTable();
            using (SqliteCommand cmd = Command(strSql, parameters))
            using (IDataReader reader = cmd.ExecuteReader())
                dt.Load(reader);
            return dt;
        }

        public object Scalar(string strSql, params object[] parameters)
        {
            using (SqliteCommand cmd = Command(strSql, parameters))
                return cmd.ExecuteScalar();
        }

        /// <summary>Missing values (null, "", 0 keys, the default date) are stored as NULL.</summary>
        public static object ToDb(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is DateTime)
                return ((DateTime)value) == Business.NullDefault.DateTimeDefault ? (object)DBNull.Value : ((DateTime)value).ToString(Converter.m_DATEFORMAT);
            if (value is string && ((string)value).Length == 0) return DBNull.Value;
            return value;
        }

        public Result BeginTransaction()
        {
            if (m_nDepth++ == 0)
                m_transaction = m_connection.BeginTransaction();
            return Result.Success;
        }

        public Result CommitTransaction()
        {
            if (m_transaction == null) return Result.Success;
            if (--m_nDepth <= 0)
            {
                m_transaction.Commit();
                m_transaction = null;
                m_nDepth = 0;
            }
            return Result.Success;
        }

        /// <summary>Rolls back the whole open transaction; without one it does nothing.</summary>
        public Result RollBackTransaction()
        {
            if (m_transaction != null)
                m_transaction.Rollback();
            m_transaction = null;
            m_nDepth = 0;
            return Result.Success;
        }

        public TableInfo Table(string strName)
        {
            TableInfo info;
            if (m_tables.TryGetValue(strName, out info)) return info;
            info = new TableInfo { Name = strName };
            foreach (DataRow row in Query("PRAGMA table_info([" + strName + "])", new object[0]).Rows)
            {
                info.Columns.Add((string)row["name"]);
                if (Convert.ToInt32(row["pk"]) > 0) info.Key = (string)row["name"];
            }
            if (info.Columns.Count == 0)
                throw new InvalidOperationException("Table " + strName + " is not in the database.");
            foreach (DataRow row in Query("PRAGMA foreign_key_list([" + strName + "])", new object[0]).Rows)
                info.ForeignKeys[(string)row["from"]] = (string)row["table"];
            foreach (DataRow row in Query("PRAGMA index_list([" + strName + "])", new object[0]).Rows)
            {
                if (Convert.ToInt32(row["unique"]) == 0 || (string)row["origin"] == "pk") continue;
                info.UniqueSets.Add(Query("PRAGMA index_info([" + row["name"] + "])", new object[0]).Rows
                    .Cast<DataRow>().Select(r => (string)r["name"]).ToArray());
            }
            m_tables[strName] = info;
            return info;
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }
    }

    public enum ComparisonOperator { Equal, Like, IsNull, IsNotNull, LessThanOrEqual, GreaterThanOrEqual }

    public enum Concatinator { And, Or }

    /// <summary>An ordered list of restrictions (or of columns to return).</summary>
    public class DBOperativeCollection : ArrayList
    {
    }

    /// <summary>A restriction, or a returned column, named by a common id such as "Table.FkColumn.Column".</summary>
    public class IDOperativeByCommonID
    {
        public IDOperativeByCommonID(string strService, string strCommonId) : this(strService, strCommonId, ComparisonOperator.Equal, null)
        {
        }

        public IDOperativeByCommonID(string strService, string strCommonId, ComparisonOperator op, object value)
        {
            Service = strService;
            CommonId = strCommonId;
            Operator = op;
            Value = value;
        }

        public string Service { get; private set; }
        public string CommonId { get; private set; }
        public ComparisonOperator Operator { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>A nested group: its members joined by Inner, the group joined to the rest by Outer.</summary>
    public class IDOpNestCollection
    {
        public IDOpNestCollection(DBOperativeCollection collection, Concatinator inner, Concatinator outer)
        {
            Collection = collection;
            Inner = inner;
            Outer = outer;
        }

        public DBOperativeCollection Collection { get; private set; }
        public Concatinator Inner { get; private set; }
        public Concatinator Outer { get; private set; }
    }

    /// <summary>
    /// Builds one SELECT over a base table: each common id walks the schema's foreign keys, one
    /// LEFT JOIN per step, and every value is a parameter.
    /// </summary>
    public class SqlQuery
    {
        private readonly DatabaseProvider m_provider;
        private readonly string m_strBaseTable;
        private readonly Dictionary<string, string> m_aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_joins = new List<string>();
        public readonly List<object> Parameters = new List<object>();

        public SqlQuery(DatabaseProvider provider, string strBaseTable)
        {
            m_provider = provider;
            m_strBaseTable = strBaseTable;
            m_aliases[strBaseTable] = "t0";
        }

        /// <summary>The SQL column that a common id names, joining the tables on its way.</summary>
        public string Column(string strCommonId)
        {
            string[] segments = strCommonId.Split('.');
            if (!segments[0].Equals(m_strBaseTable, StringComparison.OrdinalIgnoreCase) || segments.Length < 2)
                throw new ArgumentException("Common id " + strCommonId + " does not start at " + m_strBaseTable + ".");
            string strTable = m_strBaseTable, strPath = m_strBaseTable, strAlias = "t0";
            for (int i = 1; i < segments.Length - 1; i++)
            {
                TableInfo info = m_provider.Table(strTable);
                string strRef;
                if (!info.ForeignKeys.TryGetValue(segments[i], out strRef))
                    throw new ArgumentException(strTable + "." + segments[i] + " refers to no table.");
                strPath += "." + segments[i];
                string strNext;
                if (!m_aliases.TryGetValue(strPath, out strNext))
                {
                    strNext = "t" + m_aliases.Count;
                    m_aliases[strPath] = strNext;
                    m_joins.Add(string.Format(" LEFT JOIN [{0}] {1} ON {1}.[{2}] = {3}.[{4}]", strRef, strNext, m_provider.Table(strRef).Key, strAlias, segments[i]));
                }
                strTable = strRef;
                strAlias = strNext;
            }
            if (!m_provider.Table(strTable).Columns.Contains(segments[segments.Length - 1], StringComparer.OrdinalIgnoreCase))
                throw new ArgumentException("Common id " + strCommonId + " names no column.");
            return strAlias + ".[" + segments[segments.Length - 1] + "]";
        }

        /// <summary>The WHERE text of a restriction collection.</summary>
        public string Where(IEnumerable restrictions, Concatinator join)
        {
            string strSql = "";
            foreach (object item in restrictions)
            {
                string strTerm;
                Concatinator concat = join;
                IDOpNestCollection nest = item as IDOpNestCollection;
                if (nest != null)
                {
                    strTerm = "(" + Where(nest.Collection, nest.Inner) + ")";
                    concat = nest.Outer;
                }
                else
                    strTerm = Term((IDOperativeByCommonID)item);
                strSql += strSql.Length == 0 ? strTerm : (concat == Concatinator.Or ? " OR " : " AND ") + strTerm;
            }
            return strSql.Length == 0 ? "1 = 1" : strSql;
        }

        private string Term(IDOperativeByCommonID op)
        {
            string strColumn = Column(op.CommonId);
            switch (op.Operator)
            {
                case ComparisonOperator.IsNull: return strColumn + " IS NULL";
                case ComparisonOperator.IsNotNull: return strColumn + " IS NOT NULL";
            }
            string[] sql = { "=", "LIKE", "", "", "<=", ">=" };
            Parameters.Add(op.Value);
            return strColumn + " " + sql[(int)op.Operator] + " @p" + (Parameters.Count - 1);
        }

        public string From
        {
            get { return " FROM [" + m_strBaseTable + "] t0" + string.Concat(m_joins); }
        }
    }

    /// <summary>The tables that a data source may read, each reached from the base table.</summary>
    public class CDBSchema
    {
        public string BaseTable;
        public List<string> CommonIds = new List<string>();
    }

    public class SchemaLoader
    {
        private readonly DatabaseProvider m_provider;

        public SchemaLoader(DatabaseProvider provider)
        {
            m_provider = provider;
        }

        public Result GenerateSchemaByCommonID(string strService, string strCommonId, ref CDBSchema schema)
        {
            schema = new CDBSchema { BaseTable = strCommonId.Split('.')[0] };
            return AddToSchemaByCommonID(strService, strCommonId, ref schema);
        }

        /// <summary>Adds a path of tables; fails when a step is not a foreign key.</summary>
        public Result AddToSchemaByCommonID(string strService, string strCommonId, ref CDBSchema schema)
        {
            try
            {
                string strKey = m_provider.Table(strCommonId.Split('.').Last()).Key;
                new SqlQuery(m_provider, schema.BaseTable).Column(strCommonId + "." + strKey);
                schema.CommonIds.Add(strCommonId);
                return Result.Success;
            }
            catch (Exception e)
            {
                return Result.FromException(this, e);
            }
        }
    }

    public class DataSource
    {
        private CDBSchema m_schema;
        private DatabaseProvider m_provider;

        public Result Init(CDBSchema schema, DatabaseProvider provider)
        {
            m_schema = schema;
            m_provider = provider;
            return schema == null ? new Result(this, 1, ResultSeverity.Error, "No schema.") : Result.Success;
        }

        /// <summary>Selects the returned columns into one table; NoDataFound when no row matches.</summary>
        public Result Select_AsSingleTable(DBOperativeCollection returned, DBOperativeCollection restrictions, object order, ref Paging.DataSetPager pager)
        {
            try
            {
                SqlQuery query = new SqlQuery(m_provider, m_schema.BaseTable);
                string strColumns = string.Join(", ", returned.Cast<IDOperativeByCommonID>().Select(op => query.Column(op.CommonId)));
                string strWhere = query.Where(restrictions, Concatinator.And);
                pager = new Paging.DataSetPager();
                pager.Tables.Add(m_provider.Query("SELECT DISTINCT " + strColumns + query.From + " WHERE " + strWhere, query.Parameters));
                return pager.Tables[0].Rows.Count == 0 ? Result.NoDataFound : Result.Success;
            }
            catch (Exception e)
            {
                return Result.FromException(this, e);
            }
        }
    }
}

namespace Welririx.Core.Data.Paging
{
    public class DataSetPager : DataSet
    {
    }
}
