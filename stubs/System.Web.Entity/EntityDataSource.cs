// Stand-in for System.Web.UI.WebControls.EntityDataSource (System.Web.Entity), which Mono lacks and no package serves:
// it selects, inserts and updates the table dbo.<EntitySetName> through the provider of a Web.config connection string,
// turning the Entity SQL predicates of Where (it.FIELD = '...', datetime'...') into the SQL filter of the select.
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Web.UI.WebControls
{
    public class EntityDataSource : DataSourceControl
    {
        EntityDataSourceView view;

        public string ConnectionString { get; set; }
        public string EntitySetName { get; set; }
        public bool EnableInsert { get; set; }
        public bool EnableUpdate { get; set; }
        public string Where { get; set; }

        protected override DataSourceView GetView(string viewName)
        {
            return view ?? (view = new EntityDataSourceView(this));
        }
    }

    public class EntityDataSourceView : DataSourceView
    {
        readonly EntityDataSource owner;

        public EntityDataSourceView(EntityDataSource owner) : base(owner, "") { this.owner = owner; }

        public override bool CanInsert { get { return owner.EnableInsert; } }
        public override bool CanUpdate { get { return owner.EnableUpdate; } }

        string Table { get { return "dbo." + owner.EntitySetName; } }

        int Execute(string sql, IDictionary values, DataTable result)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[owner.ConnectionString.Replace("name=", "")];
            DbProviderFactory factory = DbProviderFactories.GetFactory(settings.ProviderName);
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = settings.ConnectionString;
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                int i = 0;
                foreach (DictionaryEntry value in values)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "p" + i++;
                    parameter.Value = value.Value ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                connection.Open();
                if (result == null) return command.ExecuteNonQuery();
                using (DbDataReader reader = command.ExecuteReader()) result.Load(reader);
                return result.Rows.Count;
            }
        }

        DataTable Select(string where)
        {
            DataTable table = new DataTable();
            Execute("select * from " + Table + (where.Length > 0 ? " where " + where : ""), new Hashtable(), table);
            return table;
        }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            // Unlike the real control, which runs Where as Entity SQL and applies the arguments'
            // sorting and paging, this strips each it. prefix and datetime keyword, splices the
            // rest into the SQL text and ignores the arguments.
            return Select(Regex.Replace(owner.Where ?? "", @"\bit\.|\bdatetime(?=')", "")).DefaultView;
        }

        // The values the table has columns for, each converted to its column's type, in the order of the parameters.
        OrderedDictionary Columns(IDictionary values)
        {
            DataColumnCollection columns = Select("1 = 0").Columns;
            OrderedDictionary converted = new OrderedDictionary();
            foreach (DictionaryEntry value in values)
            {
                string name = (string)value.Key;
                if (!columns.Contains(name)) continue;
                Type type = columns[name].DataType;
                string text = value.Value as string;
                converted[name] = text == null || type == typeof(string) ? value.Value : text.Length == 0 ? null : Convert.ChangeType(text, type);
            }
            return converted;
        }

        protected override int ExecuteInsert(IDictionary values)
        {
            OrderedDictionary columns = Columns(values);
            string names = string.Join(", ", columns.Keys.Cast<string>());
            string parameters = string.Join(", ", Enumerable.Range(0, columns.Count).Select(i => "@p" + i));
            return Execute("insert into " + Table + " (" + names + ") values (" + parameters + ")", columns, null);
        }

        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            OrderedDictionary columns = Columns(values);
            int i = 0;
            string set = string.Join(", ", columns.Keys.Cast<string>().Select(name => name + " = @p" + i++));
            string where = string.Join(" and ", keys.Keys.Cast<string>().Select(name => name + " = @p" + i++));
            foreach (DictionaryEntry key in keys) columns["key " + key.Key] = key.Value;
            return Execute("update " + Table + " set " + set + " where " + where, columns, null);
        }
    }
}
