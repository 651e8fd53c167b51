// Stand-in for DevExpress XPO's data store side (DevExpress.Xpo.DB) and for SQL Server: SQLite
// (Microsoft.Data.Sqlite) holds the tables; the T-SQL forms this project sends are turned into SQLite ones;
// the catalog that dbo.sysobjects/OBJECTPROPERTY answer from is kept in the table sysobjects, filled and
// emptied by CREATE/DROP PROCEDURE|TRIGGER; the procedures and triggers themselves are C# (Procedures.cs).
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;
using Microsoft.Data.Sqlite;

namespace DevExpress.Xpo.DB
{
    public class SelectStatementResultRow
    {
        public SelectStatementResultRow(object[] values) { Values = values; }
        public object[] Values { get; }
    }

    public class SelectStatementResult
    {
        public SelectStatementResult(IEnumerable<SelectStatementResultRow> rows) { Rows = rows.ToArray(); }
        public SelectStatementResultRow[] Rows { get; }
    }

    public class SelectedData
    {
        public SelectedData(params SelectStatementResult[] resultSet) { ResultSet = resultSet; }
        public SelectStatementResult[] ResultSet { get; }
    }

    public class QueryParameterCollection : List<OperandValue>
    {
        public QueryParameterCollection(params OperandValue[] parameters) : base(parameters) { }
    }

    /// <summary>One call of a stored procedure: its parameters by name, in the order passed; output parameters are set back.</summary>
    public class SprocCall
    {
        public SprocCall(SqliteDataLayer db, Session session, IEnumerable<(string name, object value)> parameters)
        {
            Db = db;
            Session = session;
            foreach (var (name, value) in parameters) { Names.Add(name.TrimStart('@')); Values.Add(value is DBNull ? null : value); }
        }
        public SqliteDataLayer Db { get; }
        public Session Session { get; }
        public List<string> Names { get; } = new();
        public List<object> Values { get; } = new();
        public List<SelectStatementResult> Selects { get; } = new();

        int IndexOf(string name) => Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        public object this[string name]
        {
            get { int i = IndexOf(name); return i < 0 ? null : Values[i]; }
            set { int i = IndexOf(name); if (i < 0) { Names.Add(name); Values.Add(value); } else Values[i] = value; }
        }
        public void Select(params object[] row) => Selects.Add(new SelectStatementResult(new[] { new SelectStatementResultRow(row) }));
        public void Select(SelectedData data) => Selects.AddRange(data.ResultSet);
    }

    public class SqliteDataLayer : IDataLayer
    {
        /// <summary>The stored procedures by name; those starting FENVOTRO_ run only once the Updater has created them.</summary>
        public static readonly Dictionary<string, Action<SprocCall>> Procedures = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>The triggers by name: their table and body, run with the keys of the rows inserted or updated.</summary>
        public static readonly Dictionary<string, (string table, bool onUpdate, Action<SqliteDataLayer, List<object>> body)> Triggers = new(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Type> typesByName = new();

        static SqliteDataLayer() => SqlServerProcedures.Register();

        public SqliteDataLayer(string connectionString)
        {
            Connection = new SqliteConnection(connectionString);
            Connection.Open();
            bool isNew = Convert.ToInt64(Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table'")) == 0;
            if (isNew)
            {
                using Stream seed = typeof(SqliteDataLayer).Assembly.GetManifestResourceStream("seed.sql");
                Run(new StreamReader(seed).ReadToEnd());
            }
            Run("CREATE TABLE IF NOT EXISTS sysobjects (name TEXT PRIMARY KEY, kind TEXT)");
            Run("CREATE TABLE IF NOT EXISTS XPObjectType (OID INTEGER PRIMARY KEY AUTOINCREMENT, TypeName TEXT UNIQUE, AssemblyName TEXT)");
        }

        public SqliteConnection Connection { get; }
        SqliteTransaction transaction;

        public void Dispose() => Connection.Dispose();

        SqliteCommand Command(string sql, IEnumerable<(string, object)> parameters = null)
        {
            SqliteCommand cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = transaction;
            if (parameters != null)
                foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, ToDb(value));
            return cmd;
        }

        public int Run(string sql, params (string, object)[] parameters) { using var cmd = Command(sql, parameters); return cmd.ExecuteNonQuery(); }
        public object Scalar(string sql, params (string, object)[] parameters) { using var cmd = Command(sql, parameters); return Normalize(cmd.ExecuteScalar()); }

        public List<Dictionary<string, object>> Query(string sql, params (string, object)[] parameters)
        {
            using var cmd = Command(sql, parameters);
            using var reader = cmd.ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++) row[reader.GetName(i)] = Normalize(reader.GetValue(i));
                rows.Add(row);
            }
            return rows;
        }

        public SelectedData Select(string sql, params (string, object)[] parameters)
        {
            var results = new List<SelectStatementResult>();
            using var cmd = Command(sql, parameters);
            using var reader = cmd.ExecuteReader();
            do
            {
                var rows = new List<SelectStatementResultRow>();
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++) values[i] = Normalize(reader.GetValue(i));
                    rows.Add(new SelectStatementResultRow(values));
                }
                if (reader.FieldCount > 0) results.Add(new SelectStatementResult(rows));
            } while (reader.NextResult());
            return new SelectedData(results.ToArray());
        }

        /// <summary>Values as SQL Server gives them: NULL as null, an integer that fits as int.</summary>
        static object Normalize(object v) => v is DBNull ? null : v is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v;

        /// <summary>
        /// decimal goes in as double (and SqlType gives it a REAL column), so decimals past about
        /// 15 significant digits come back rounded, unlike SQL Server decimal columns, which keep
        /// them exact; DateTime is kept as text to the millisecond.
        /// </summary>
        public static object ToDb(object v) => v switch
        {
            null => DBNull.Value,
            XPBaseObject o => ToDb(o.Session.GetKeyValue(o)),
            Enum e => Convert.ToInt64(e),
            char c => c == '\0' ? "" : c.ToString(),
            bool b => b ? 1 : 0,
            DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
            Guid g => g.ToString(),
            decimal m => (double)m,
            _ => v,
        };

        public static object FromDb(object v, Type type, Session session)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (v == null || v is DBNull) return type.IsValueType && t == type ? Activator.CreateInstance(type) : null;
            if (typeof(XPBaseObject).IsAssignableFrom(t)) return session?.GetObjectByKey(t, v);
            if (t.IsInstanceOfType(v)) return v;
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (t == typeof(char)) { string s = v.ToString(); return s.Length > 0 ? s[0] : '\0'; }
            if (t == typeof(bool)) return v is string bs ? bs == "1" || bool.TryParse(bs, out bool bv) && bv : Convert.ToInt64(v) != 0;
            if (t == typeof(DateTime)) return DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);
            if (t == typeof(Guid)) return Guid.Parse(v.ToString());
            return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
        }

        static string SqlType(Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (typeof(XPBaseObject).IsAssignableFrom(t)) return SqlType(XPClassInfo.Get(t).KeyMember.MemberType);
            if (t == typeof(double) || t == typeof(float) || t == typeof(decimal)) return "REAL";
            if (t.IsPrimitive && t != typeof(char) || t.IsEnum) return "INTEGER";
            return t == typeof(byte[]) ? "BLOB" : "TEXT";
        }

        // ---- schema ----

        /// <summary>Creates the missing tables and columns of the persistent classes among the given types.</summary>
        public void UpdateSchema(IEnumerable<Type> types)
        {
            var classes = types.Where(XPClassInfo.IsPersistentType).Select(XPClassInfo.Get).ToList();
            foreach (Type t in classes.Select(c => c.ClassType)) typesByName[t.FullName] = t;
            foreach (XPClassInfo owner in classes.Select(c => c.TableOwner).Distinct())
            {
                string keyCol = owner.KeyMember.ColumnName;
                Run($"CREATE TABLE IF NOT EXISTS [{owner.TableName}] ([{keyCol}] {SqlType(owner.KeyMember.MemberType)} PRIMARY KEY)");
                var existing = Query($"PRAGMA table_info([{owner.TableName}])").Select(r => (string)r["name"]).ToHashSet(StringComparer.OrdinalIgnoreCase);
                var columns = owner.TableColumns.Select(m => (m.ColumnName, SqlType(m.MemberType))).ToList();
                if (owner == owner.Root) columns.Add(("ObjectType", "INTEGER"));
                if (owner == owner.Root && owner.DeferredDeletion) columns.Add(("GCRecord", "INTEGER"));
                foreach (var (name, type) in columns)
                    if (existing.Add(name)) Run($"ALTER TABLE [{owner.TableName}] ADD COLUMN [{name}] {type}");
            }
            foreach (XPClassInfo c in classes)
                foreach (XPCollectionInfo info in c.Collections.Select(x => c.GetCollectionInfo(x.Property.Name)).Where(i => i.LinkTable != null))
                    Run($"CREATE TABLE IF NOT EXISTS [{info.LinkTable}] (Key1 TEXT, Key2 TEXT, PRIMARY KEY (Key1, Key2))");
        }

        // ---- objects ----

        static string LiveFilter(XPClassInfo table) => table == table.Root && table.DeferredDeletion ? " AND GCRecord IS NULL" : "";

        internal Dictionary<string, object> ReadRow(XPClassInfo table, object key) =>
            Query($"SELECT * FROM [{table.TableName}] WHERE [{table.KeyMember.ColumnName}] = @k{LiveFilter(table)}", ("@k", key)).FirstOrDefault();

        internal List<Dictionary<string, object>> ReadRows(XPClassInfo root) =>
            Query($"SELECT * FROM [{root.TableName}] WHERE 1 = 1{LiveFilter(root)}");

        internal IEnumerable<object> ReadKeys(XPClassInfo table, string keyColumn, string referenceColumn, object ownerKey) =>
            Query($"SELECT [{keyColumn}] AS k FROM [{table.TableName}] WHERE [{referenceColumn}] = @o{LiveFilter(table)}", ("@o", ownerKey)).Select(r => r["k"]);

        internal IEnumerable<object> ReadLinks(XPCollectionInfo info, object ownerKey) =>
            Query(info.OwnerIsFirst ? $"SELECT Key2 AS k FROM [{info.LinkTable}] WHERE Key1 = @o" : $"SELECT Key1 AS k FROM [{info.LinkTable}] WHERE Key2 = @o", ("@o", ownerKey)).Select(r => r["k"]);

        internal Type ResolveObjectType(Dictionary<string, object> row, Type requested)
        {
            if (row.TryGetValue("ObjectType", out object id) && id != null
                && Scalar("SELECT TypeName FROM XPObjectType WHERE OID = @id", ("@id", id)) is string name
                && typesByName.TryGetValue(name, out Type t))
                return t;
            return requested.IsAbstract ? null : requested;
        }

        int TypeId(Type t)
        {
            object id = Scalar("SELECT OID FROM XPObjectType WHERE TypeName = @n", ("@n", t.FullName));
            if (id != null) return (int)id;
            Run("INSERT INTO XPObjectType (TypeName, AssemblyName) VALUES (@n, @a)", ("@n", t.FullName), ("@a", t.Assembly.GetName().Name));
            return (int)Scalar("SELECT OID FROM XPObjectType WHERE TypeName = @n", ("@n", t.FullName));
        }

        internal void Write(Session session, IEnumerable<XPBaseObject> objects, List<XPBaseObject> newObjects, List<(XPCollectionInfo info, object owner, object item, bool add)> links)
        {
            transaction = Connection.BeginTransaction();
            try
            {
                foreach (XPBaseObject o in objects)
                {
                    XPClassInfo ci = o.ClassInfo;
                    XPMemberInfo keyMember = ci.KeyMember;
                    bool isNew = newObjects.Contains(o);
                    if (isNew && ci.KeyAutoGenerate && Equals(keyMember.Property.GetValue(o), FromDb(null, keyMember.MemberType, null)))
                        keyMember.Property.SetValue(o, keyMember.MemberType == typeof(Guid) ? Guid.NewGuid()
                            : FromDb(Convert.ToInt64(Scalar($"SELECT IFNULL(MAX([{keyMember.ColumnName}]), 0) + 1 FROM [{ci.Root.TableName}]")), keyMember.MemberType, null));
                    object key = keyMember.Property.GetValue(o);
                    foreach (XPClassInfo table in ci.TableChain)
                    {
                        var values = table.TableColumns.Where(m => m.Property.DeclaringType.IsInstanceOfType(o))
                            .Select(m => (m.ColumnName, m.Property.GetValue(o))).ToList();
                        if (table == table.Root) values.Add(("ObjectType", TypeId(o.GetType())));
                        if (o.IsDeleted && !ci.DeferredDeletion) { Run($"DELETE FROM [{table.TableName}] WHERE [{keyMember.ColumnName}] = @k", ("@k", key)); continue; }
                        if (o.IsDeleted && table == table.Root) values.Add(("GCRecord", Random.Shared.Next(1, int.MaxValue)));
                        var parameters = values.Select((v, i) => ("@v" + i, v.Item2)).Append(("@k", key)).ToArray();
                        if (isNew)
                            Run($"INSERT INTO [{table.TableName}] ([{keyMember.ColumnName}]{string.Concat(values.Select(v => ", [" + v.ColumnName + "]"))}) VALUES (@k{string.Concat(values.Select((v, i) => ", @v" + i))})", parameters);
                        else if (values.Count > 0)
                            Run($"UPDATE [{table.TableName}] SET {string.Join(", ", values.Select((v, i) => $"[{v.ColumnName}] = @v{i}"))} WHERE [{keyMember.ColumnName}] = @k", parameters);
                        // Triggers fire only here and through FireTriggers, once per row for each
                        // table of the chain, and not for deleted objects; rows changed by raw SQL
                        // through ExecuteNonQuery and the GCRecord update of a deferred deletion
                        // fire none, whereas SQL Server fires AFTER INSERT/UPDATE triggers for any
                        // such statement.
                        if (!o.IsDeleted) FireTriggers(table.TableName, new List<object> { key }, isNew);
                    }
                }
                foreach (var (info, owner, item, add) in links)
                {
                    object ownerKey = session.GetKeyValue(owner), itemKey = session.GetKeyValue(item);
                    var keys = info.OwnerIsFirst ? (ownerKey, itemKey) : (itemKey, ownerKey);
                    Run(add ? $"INSERT OR IGNORE INTO [{info.LinkTable}] (Key1, Key2) VALUES (@a, @b)" : $"DELETE FROM [{info.LinkTable}] WHERE Key1 = @a AND Key2 = @b", ("@a", keys.Item1), ("@b", keys.Item2));
                }
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
            finally
            {
                transaction.Dispose();
                transaction = null;
            }
        }

        /// <summary>Runs the created triggers of a table for the keys of the rows just inserted (or updated).</summary>
        public void FireTriggers(string table, List<object> keys, bool inserted)
        {
            foreach (var (name, trigger) in Triggers)
                if (string.Equals(trigger.table, table, StringComparison.OrdinalIgnoreCase) && (inserted || trigger.onUpdate) && IsCreated(name, "IsTrigger"))
                    trigger.body(this, keys);
        }

        // ---- SQL Server's side ----

        public bool IsCreated(string name, string kind) => Convert.ToInt32(Scalar("SELECT COUNT(*) FROM sysobjects WHERE name = @n AND kind = @k", ("@n", name), ("@k", kind))) > 0;

        static readonly Regex createObject = new(@"^\s*CREATE\s+(PROCEDURE|TRIGGER)\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?", RegexOptions.IgnoreCase);
        static readonly Regex dropObject = new(@"^\s*DROP\s+(PROCEDURE|TRIGGER|TABLE|VIEW|FUNCTION)\s+\[?(\w+)\]?\s*$", RegexOptions.IgnoreCase);
        static readonly Regex execCall = new(@"^\s*exec(?:ute)?\s+(?:dbo\.)?(\w+)\s*(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex execArgument = new(@"@(\w+)\s*=\s*(N?'(?:[^']|'')*'|NULL|-?[\d.]+)", RegexOptions.IgnoreCase);

        /// <summary>T-SQL forms of this project turned into SQLite: TOP n, N'..', dbo., the sysobjects catalog.</summary>
        public static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bN'", "'");
            sql = Regex.Replace(sql, @"\bdbo\.", "", RegexOptions.IgnoreCase);
            // Only an object_id call on a parameter, compared with id, is rewritten: id =
            // object_id(@p0) becomes name = @p0, and OBJECTPROPERTY(id, 'IsProcedure') = 1 becomes
            // kind = 'IsProcedure', matching the sysobjects table; other catalog queries are left
            // as they are.
            sql = Regex.Replace(sql, @"\bid\s*=\s*object_id\((@\w+)\)", "name = $1", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"OBJECTPROPERTY\(\s*id\s*,\s*'(\w+)'\)\s*=\s*1", "kind = '$1'", RegexOptions.IgnoreCase);
            Match top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);
            // Only a TOP at the very start is rewritten: select top 5 Name from T order by Name
            // becomes SELECT Name from T order by Name LIMIT 5, while a TOP in a subquery or
            // written TOP (5) reaches SQLite unchanged, though SQL Server accepts both.
            if (top.Success) sql = "SELECT " + sql.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            return sql;
        }

        static IEnumerable<(string, object)> Bind(QueryParameterCollection parameters) =>
            parameters?.Select((p, i) => ("@p" + i, p.Value)) ?? Enumerable.Empty<(string, object)>();

        internal object ExecuteScalar(Session session, string sql, QueryParameterCollection parameters) =>
            Scalar(Translate(sql), Bind(parameters).ToArray());

        internal SelectedData ExecuteQuery(Session session, string sql, string[] names, object[] values) =>
            Select(Translate(sql), names?.Select((n, i) => (n, values[i])).ToArray() ?? Array.Empty<(string, object)>());

        internal int ExecuteNonQuery(Session session, string sql, QueryParameterCollection parameters)
        {
            Match m = createObject.Match(sql);
            if (m.Success)
            {
                // The procedure or trigger text is neither run nor kept: only its name goes into
                // sysobjects, and the C# body registered under that name in Procedures or Triggers
                // runs instead, so editing the T-SQL changes nothing here, unlike SQL Server,
                // which compiles and stores it.
                string kind = m.Groups[1].Value.Equals("PROCEDURE", StringComparison.OrdinalIgnoreCase) ? "IsProcedure" : "IsTrigger";
                if (IsCreated(m.Groups[2].Value, kind)) throw new InvalidOperationException($"There is already an object named '{m.Groups[2].Value}' in the database.");
                return Run("INSERT INTO sysobjects (name, kind) VALUES (@n, @k)", ("@n", m.Groups[2].Value), ("@k", kind));
            }
            m = dropObject.Match(sql);
            if (m.Success && (m.Groups[1].Value.ToUpperInvariant() is "PROCEDURE" or "TRIGGER"))
            {
                if (Run("DELETE FROM sysobjects WHERE name = @n", ("@n", m.Groups[2].Value)) == 0)
                    throw new InvalidOperationException($"Cannot drop '{m.Groups[2].Value}': it does not exist.");
                return -1;
            }
            m = execCall.Match(sql);
            if (m.Success)
            {
                // Only named arguments with literal values are read, so exec dbo.SomeProc @a =
                // N'it''s', @b = 5 calls SomeProc with a = it's and b = 5; positional arguments,
                // variables and OUTPUT markers are dropped without error, though SQL Server's EXEC
                // takes them.
                var arguments = execArgument.Matches(m.Groups[2].Value).Select(a => (a.Groups[1].Value, ParseLiteral(a.Groups[2].Value)));
                ExecuteSproc(session, m.Groups[1].Value, arguments);
                return -1;
            }
            return Run(Translate(sql), Bind(parameters).ToArray());
        }

        static object ParseLiteral(string text)
        {
            if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
            if (text.StartsWith("N'") || text.StartsWith("'")) return text.Substring(text.IndexOf('\'') + 1).TrimEnd('\'').Replace("''", "'");
            return text.Contains('.') ? double.Parse(text, CultureInfo.InvariantCulture) : long.Parse(text, CultureInfo.InvariantCulture);
        }

        internal SelectedData ExecuteSproc(Session session, string name, OperandValue[] parameters) =>
            ExecuteSproc(session, name, parameters.Select(p => ((p as OperandParameter)?.ParameterName ?? "", p.Value)));

        /// <summary>Runs a procedure: its own selects first, then one row with the value of every parameter in the order passed.</summary>
        public SelectedData ExecuteSproc(Session session, string name, IEnumerable<(string, object)> parameters)
        {
            if (!Procedures.TryGetValue(name, out Action<SprocCall> body)
                || name.StartsWith("FENVOTRO_", StringComparison.OrdinalIgnoreCase) && !IsCreated(name, "IsProcedure"))
                throw new InvalidOperationException($"Could not find stored procedure '{name}'.");
            var call = new SprocCall(this, session, parameters);
            body(call);
            var results = call.Selects.ToList();
            results.Add(new SelectStatementResult(new[] { new SelectStatementResultRow(call.Values.Select(Normalize).ToArray()) }));
            return new SelectedData(results.ToArray());
        }
    }
}
