// Stand-in for the Welririx framework (Welririx.Core.Business): components that persist their
// properties to the table of their class name, collections and the applet's component list.
// Not the maker's code; written from the module's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
    public static class NullDefault
    {
        public const string StringDefault = "";
        public static readonly DateTime DateTimeDefault = DateTime.MinValue;
    }

    public interface IReadOnlyComponent
    {
        Result Load();
        Result Clear();
    }

    public interface IComponent : IReadOnlyComponent
    {
        Result LoadByKey();
        Result LoadByID();
        Result Add();
        Result Update();
        Result Delete();
        Result CopyFrom(IComponent source);
        Result SetProperty(string strPath, object value);
        Result BeginTransaction(string strName = null);
        Result CommitTransaction(string strName = null);
        Result RollBackTransaction(string strName = null);
    }

    /// <summary>What components and collections share: the user, its database and the table.</summary>
    public abstract class ComponentBase
    {
        protected User m_user;

        internal static void SetUser(IReadOnlyComponent component, User user)
        {
            ComponentBase cb = component as ComponentBase;
            if (cb != null) cb.m_user = user;
        }

        protected DatabaseProvider Provider
        {
            get
            {
                if (m_user == null || m_user.GetProvider() == null)
                    throw new InvalidOperationException(GetType().Name + " has no user with a database.");
                return m_user.GetProvider();
            }
        }

        public Result BeginTransaction(string strName = null)
        {
            return Provider.BeginTransaction();
        }

        public Result CommitTransaction(string strName = null)
        {
            return Provider.CommitTransaction();
        }

        public Result RollBackTransaction(string strName = null)
        {
            return Provider.RollBackTransaction();
        }
    }

    /// <summary>
    /// A component stored in the table named like its class. Its values are kept by column name; a
    /// column that refers to another table holds a child component, created on first use with the
    /// key that the column stored. A component whose key was set but that was not loaded loads
    /// itself when another of its values is read.
    /// </summary>
    public abstract class BusinessComponent : ComponentBase, IComponent
    {
        private Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private bool m_bLoaded;

        protected virtual string TableName { get { return GetType().Name; } }

        protected TableInfo Table { get { return Provider.Table(TableName); } }

        /// <summary>The stored key value, or for a child component its key.</summary>
        internal object KeyValue { get { return Raw(Table.Key); } }

        private object Raw(string strName)
        {
            object value;
            m_values.TryGetValue(strName, out value);
            BusinessComponent child = value as BusinessComponent;
            return child != null ? child.KeyValue : value;
        }

        private bool HasValue(object value)
        {
            return !(DatabaseProvider.ToDb(value) is DBNull) && !(value is int && (int)value == 0);
        }

        protected object GetValue(string strName)
        {
            if (!m_bLoaded && !strName.Equals(Table.Key, StringComparison.OrdinalIgnoreCase) && HasValue(KeyValue))
            {
                m_bLoaded = true;
                LoadByKey();
            }
            object value;
            m_values.TryGetValue(strName, out value);
            return value;
        }

        protected void SetValue(string strName, object value)
        {
            if (strName.Equals(Table.Key, StringComparison.OrdinalIgnoreCase) && Converter.CastToString(Raw(strName)) != Converter.CastToString(value))
                m_bLoaded = false;
            m_values[strName] = value;
        }

        protected string GetString(string strName)
        {
            return Converter.CastToString(GetValue(strName));
        }

        protected int GetInt(string strName)
        {
            return Converter.CastToInt(GetValue(strName));
        }

        protected DateTime GetDate(string strName)
        {
            return (DateTime)Converter.CastTo(GetValue(strName), typeof(DateTime));
        }

        /// <summary>The child component of a column that refers to another table.</summary>
        protected object GetChild(string strName)
        {
            object value = GetValue(strName);
            if (value is BusinessComponent) return value;
            string strMoniker = GetType().Namespace + "." + Table.ForeignKeys[strName];
            BusinessComponent child = (BusinessComponent)ServerApplication.NewComponent(strMoniker, m_user);
            if (value != null && !(value is DBNull))
                child.SetValue(child.Table.Key, value);
            m_values[strName] = child;
            return child;
        }

        protected void SetChild(string strName, object child)
        {
            m_values[strName] = child;
        }

        public Result Load()
        {
            return HasValue(KeyValue) ? LoadByKey() : LoadByID();
        }

        public Result LoadByKey()
        {
            return LoadWhere(new[] { Table.Key });
        }

        /// <summary>Loads by the first unique set of columns that all hold values.</summary>
        public Result LoadByID()
        {
            string[] columns = Table.UniqueSets.FirstOrDefault(set => set.All(c => HasValue(Raw(c))));
            return columns == null ? Result.NoDataFound : LoadWhere(columns);
        }

        private Result LoadWhere(string[] columns)
        {
            try
            {
                DataTable dt = Provider.Query("SELECT * FROM [" + TableName + "] WHERE "
                    + string.Join(" AND ", columns.Select((c, i) => "[" + c + "] = @p" + i)), columns.Select(Raw).ToList());
                m_bLoaded = true;
                if (dt.Rows.Count == 0) return Result.NoDataFound;
                Fill(dt.Rows[0]);
                return Result.Success;
            }
            catch (Exception e)
            {
                return Result.FromException(this, e);
            }
        }

        internal void Fill(DataRow row)
        {
            m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (DataColumn col in row.Table.Columns)
                m_values[col.ColumnName] = row[col] is DBNull ? null : row[col] is long ? Convert.ToInt32(row[col]) : row[col];
            m_bLoaded = true;
        }

        public Result Add()
        {
            try
            {
                List<string> columns = Table.Columns.Where(c => !c.Equals(Table.Key, StringComparison.OrdinalIgnoreCase) || HasValue(Raw(c))).ToList();
                Provider.Execute("INSERT INTO [" + TableName + "] (" + string.Join(", ", columns.Select(c => "[" + c + "]"))
                    + ") VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")", columns.Select(Raw).ToArray());
                if (!HasValue(KeyValue))
                    m_values[Table.Key] = Convert.ToInt32(Provider.Scalar("SELECT last_insert_rowid()"));
                m_bLoaded = true;
                return Result.Success;
            }
            catch (Exception e)
            {
                return Result.FromException(this, e);
            }
        }

        public Result Update()
        {
            try
            {
                List<string> columns = Table.Columns.Where(c => !c.Equals(Table.Key, StringComparison.OrdinalIgnoreCase)).ToList();
                List<object> values = columns.Select(Raw).ToList();
                values.Add(KeyValue);
                int nRows = Provider.Execute("UPDATE [" + TableName + "] SET " + string.Join(", ", columns.Select((c, i) => "[" + c + "] = @p" + i))
                    + " WHERE [" + Table.Key + "] = @p" + columns.Count, values.ToArray());
                return nRows == 1 ? Result.Success : new Result(this, 1, ResultSeverity.Error, TableName + " " + KeyValue + " was not found.");
            }
            catch (Exception e)
            {
                return Result.FromException(this, e);
            }
        }

        public Result Delete()
        {
            try
            {
                int nRows = Provider.Execute("DELETE FROM [" + TableName + "] WHERE [" + Table.Key + "] = @p0", KeyValue);
                return nRows == 1 ? Result.Success : new Result(this, 1, ResultSeverity.Error, TableName + " " + KeyValue + " was not found.");
            }
            catch (Exception e)
            {
                return Result.FromException(this, e);
            }
        }

        public Result Clear()
        {
            m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            m_bLoaded = false;
            return Result.Success;
        }

        /// <summary>Copies the stored values of another component of the same table, but not its key.</summary>
        public Result CopyFrom(IComponent source)
        {
            BusinessComponent other = (BusinessComponent)source;
            foreach (string strColumn in Table.Columns.Where(c => !c.Equals(Table.Key, StringComparison.OrdinalIgnoreCase)))
                m_values[strColumn] = other.Raw(strColumn);
            return Result.Success;
        }

        /// <summary>Sets a property by a dotted path; NoDataFound when a name is not a property.</summary>
        public Result SetProperty(string strPath, object value)
        {
            try
            {
                object target = this;
                string[] names = strPath.Split('.');
                for (int i = 0; i < names.Length; i++)
                {
                    PropertyInfo prop = FindProperty(target.GetType(), names[i]);
                    if (prop == null) return Result.NoDataFound;
                    if (i == names.Length - 1)
                        prop.SetValue(target, Converter.CastTo(value, prop.PropertyType), null);
                    else
                        target = prop.GetValue(target, null);
                }
                return Result.Success;
            }
            catch (Exception e)
            {
                return Result.FromException(this, e);
            }
        }

        /// <summary>A public property, or one that the class implements for an interface only.</summary>
        private static PropertyInfo FindProperty(Type type, string strName)
        {
            return type.GetProperty(strName) ?? type.GetInterfaces().Select(i => i.GetProperty(strName)).FirstOrDefault(p => p != null);
        }

        /// <summary>Reads a property by a dotted path; null when a name is not a property.</summary>
        public object GetProperty(string strPath)
        {
            object target = this;
            foreach (string strName in strPath.Split('.'))
            {
                PropertyInfo prop = target == null ? null : FindProperty(target.GetType(), strName);
                if (prop == null) return null;
                target = prop.GetValue(target, null);
            }
            return target;
        }
    }

    /// <summary>
    /// A list of components of one table, loaded by its filter properties (each one a column of
    /// that table) or by a restriction collection.
    /// </summary>
    public abstract class BusinessCollection : ComponentBase, IReadOnlyComponent, IEnumerable
    {
        private readonly ArrayList m_items = new ArrayList();
        private readonly Dictionary<string, object> m_filters = new Dictionary<string, object>();

        /// <summary>The full type name of the items.</summary>
        protected abstract string ItemMoniker { get; }

        private string ItemTable { get { return ItemMoniker.Substring(ItemMoniker.LastIndexOf('.') + 1); } }

        protected object GetFilter(string strName)
        {
            object value;
            m_filters.TryGetValue(strName, out value);
            return value;
        }

        protected void SetFilter(string strName, object value)
        {
            m_filters[strName] = value;
        }

        public Result Load()
        {
            DBOperativeCollection restrictions = new DBOperativeCollection();
            foreach (KeyValuePair<string, object> filter in m_filters)
                restrictions.Add(new IDOperativeByCommonID("", ItemTable + "." + filter.Key, ComparisonOperator.Equal, filter.Value));
            return Load(restrictions);
        }

        public Result Load(DBOperativeCollection restrictions)
        {
            try
            {
                m_items.Clear();
                SqlQuery query = new SqlQuery(Provider, ItemTable);
                string strWhere = query.Where(restrictions, Concatinator.And);
                DataTable dt = Provider.Query("SELECT t0.*" + query.From + " WHERE " + strWhere + " ORDER BY t0.[" + Provider.Table(ItemTable).Key + "]", query.Parameters);
                foreach (DataRow row in dt.Rows)
                {
                    BusinessComponent item = (BusinessComponent)ServerApplication.NewComponent(ItemMoniker, m_user);
                    item.Fill(row);
                    m_items.Add(item);
                }
                return m_items.Count == 0 ? Result.NoDataFound : Result.Success;
            }
            catch (Exception e)
            {
                return Result.FromException(this, e);
            }
        }

        public Result Add(object item)
        {
            m_items.Add(item);
            return Result.Success;
        }

        public Result Clear()
        {
            m_items.Clear();
            m_filters.Clear();
            return Result.Success;
        }

        public IEnumerator GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }

    /// <summary>The components of an applet by id; it lives as long as the applet.</summary>
    public class ComponentList
    {
        private readonly Dictionary<string, IReadOnlyComponent> m_components = new Dictionary<string, IReadOnlyComponent>();

        public Result Add(IReadOnlyComponent component, string strId)
        {
            m_components[strId] = component;
            return Result.Success;
        }

        public IReadOnlyComponent GetByID(string strId)
        {
            IReadOnlyComponent component;
            m_components.TryGetValue(strId, out component);
            return component;
        }

        public Result Clear()
        {
            m_components.Clear();
            return Result.Success;
        }
    }
}
