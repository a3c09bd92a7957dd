// Stand-in for the Welririx framework (Welririx.Core): results, context, users, the server
// application and its string resources. Not the maker's code; written from the module's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Welririx.Core
{
    public enum ResultSeverity { Success, Information, Warning, Error }

    /// <summary>
    /// Outcome of a call. NoDataFound is a success; + keeps the most severe of two results.
    /// </summary>
    public class Result
    {
        private const long m_NODATAFOUND = -100;

        public static readonly Result Success = new Result(0, ResultSeverity.Success, "");
        public static readonly Result NoDataFound = new Result(m_NODATAFOUND, ResultSeverity.Information, "No data found.");

        public Result(long nCode, ResultSeverity severity, string strMessage) : this(null, nCode, severity, strMessage)
        {
        }

        public Result(object source, long nCode, ResultSeverity severity, string strMessage)
        {
            Source = source;
            Code = nCode;
            Severity = severity;
            Message = strMessage;
        }

        public object Source { get; private set; }
        public long Code { get; private set; }
        public ResultSeverity Severity { get; private set; }
        public string Message { get; private set; }
        public bool IsSuccess { get { return Severity < ResultSeverity.Error; } }
        public bool IsNoDataFound { get { return Code == m_NODATAFOUND; } }

        public static Result operator +(Result resLeft, Result resRight)
        {
            if (resLeft == null) return resRight;
            if (resRight == null) return resLeft;
            return resRight.Severity > resLeft.Severity ? resRight : resLeft;
        }

        public static bool operator ==(Result resLeft, Result resRight)
        {
            if (ReferenceEquals(resLeft, resRight)) return true;
            if (ReferenceEquals(resLeft, null) || ReferenceEquals(resRight, null)) return false;
            return resLeft.Code == resRight.Code && resLeft.Severity == resRight.Severity;
        }

        public static bool operator !=(Result resLeft, Result resRight)
        {
            return !(resLeft == resRight);
        }

        public override bool Equals(object obj)
        {
            return this == obj as Result;
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode() ^ Severity.GetHashCode();
        }

        public override string ToString()
        {
            return Severity + (Message.Length > 0 ? ": " + Message : "");
        }

        /// <summary>An error result carrying the exception's message.</summary>
        public static Result FromException(object source, Exception e)
        {
            return new Result(source, -1, ResultSeverity.Error, e.GetBaseException().Message);
        }
    }

    /// <summary>
    /// Conversions that read missing values as the NullDefault of their type.
    /// </summary>
    public static class Converter
    {
        public const string m_DATEFORMAT = "yyyy-MM-dd HH:mm:ss";

        public static string CastToString(object obj)
        {
            if (obj == null || obj is DBNull) return Business.NullDefault.StringDefault;
            if (obj is DateTime)
                return ((DateTime)obj) == Business.NullDefault.DateTimeDefault ? Business.NullDefault.StringDefault : ((DateTime)obj).ToString(m_DATEFORMAT);
            return obj.ToString();
        }

        public static int CastToInt(object obj)
        {
            string strValue = CastToString(obj);
            return strValue.Length == 0 ? 0 : Convert.ToInt32(obj);
        }

        /// <summary>Converts a value to the given type; empty text and null give the type's default.</summary>
        public static object CastTo(object obj, Type type)
        {
            if (obj != null && type.IsInstanceOfType(obj)) return obj;
            string strValue = CastToString(obj);
            if (type == typeof(string)) return strValue;
            if (type == typeof(DateTime)) return strValue.Length == 0 ? Business.NullDefault.DateTimeDefault : DateTime.Parse(strValue);
            if (type == typeof(bool)) return strValue.Length > 0 && Convert.ToBoolean(obj);
            if (type.IsEnum) return Enum.Parse(type, strValue, true);
            if (strValue.Length == 0) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return Convert.ChangeType(obj, type);
        }
    }

    /// <summary>
    /// The request context of one applet: its instance id, the session it shares with the others,
    /// the control that raised the event and the control values of its pages.
    /// </summary>
    public class Context
    {
        public Context(Hashtable session)
        {
            InstanceId = Guid.NewGuid().ToString("N");
            Session = session;
            ControlValues = new Hashtable();
            StateValues = new Hashtable();
        }

        public string InstanceId { get; private set; }
        public Hashtable Session { get; private set; }
        public string SourceID { get; set; }
        public Hashtable ControlValues { get; private set; }
        internal Hashtable StateValues { get; private set; }
    }

    /// <summary>
    /// A signed-in user: the database provider and the granted rights. No sign-in is made here.
    /// </summary>
    public class User
    {
        private readonly HashSet<string> m_rights = new HashSet<string>();

        public User(Data.DatabaseProvider provider)
        {
            m_provider = provider;
        }

        private readonly Data.DatabaseProvider m_provider;

        public Data.DatabaseProvider GetProvider()
        {
            return m_provider;
        }

        /// <summary>Grants access ids and access paths.</summary>
        public User Grant(params object[] rights)
        {
            foreach (object right in rights)
                m_rights.Add(right.ToString());
            return this;
        }

        public bool HasAccess(int nAccessId)
        {
            return m_rights.Contains(nAccessId.ToString());
        }

        public bool HaveAccRight(string strAppletPath, string strStatusPath)
        {
            return m_rights.Contains(strAppletPath) && m_rights.Contains(strStatusPath);
        }
    }

    /// <summary>Reads the string resources of the assembly that asks for them.</summary>
    public class LocalStrings
    {
        public Result LoadLocalString(ref string strValue, object source, string strId, params string[] args)
        {
            Assembly asm = source.GetType().Assembly;
            foreach (string strName in asm.GetManifestResourceNames().Where(n => n.EndsWith(".resources")))
            {
                string strFound = new ResourceManager(strName.Substring(0, strName.Length - ".resources".Length), asm).GetString(strId);
                if (strFound != null)
                {
                    strValue = args.Length > 0 ? string.Format(strFound, args) : strFound;
                    return Result.Success;
                }
            }
            return new Result(source, 1, ResultSeverity.Error, "String resource " + strId + " not found.");
        }
    }

    public static class ServerApplication
    {
        public static readonly LocalStrings Strings = new LocalStrings();

        /// <summary>Creates a component by its full type name for the given user.</summary>
        public static Business.IReadOnlyComponent NewComponent(string strMoniker, object context, User user)
        {
            Type type = FindType(strMoniker);
            if (type == null) return null;
            Business.IReadOnlyComponent component = (Business.IReadOnlyComponent)Activator.CreateInstance(type);
            Business.ComponentBase.SetUser(component, user);
            return component;
        }

        public static Business.IReadOnlyComponent NewComponent(string strMoniker, User user)
        {
            return NewComponent(strMoniker, null, user);
        }

        public static DateTime GetDateToday()
        {
            return DateTime.Today;
        }

        public static Data.SchemaLoader GetSchemaLoader(Data.DatabaseProvider provider)
        {
            return new Data.SchemaLoader(provider);
        }

        /// <summary>Finds a type by its full name in the loaded assemblies.</summary>
        public static Type FindType(string strTypeName)
        {
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(strTypeName, false))
                .FirstOrDefault(t => t != null);
        }
    }
}
