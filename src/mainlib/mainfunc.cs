/*
 * Looks up users' menu rights and store codes, and maps store codes to store names and back, each
 * lookup going through QueryValue, which opens a fresh connection per call from the POS connection
 * string and returns the first column of the first row. The string lookups pass through ISDBNULLT,
 * so a missing row or a NULL column comes back as an empty string rather than null.
 */
using System;
using System.Configuration;
using System.Data.Common;

namespace mainlib
{
    // Shared functions of the back office: users, their menu rights and stores, read from the database of
    // the connection string POS in Web.config through its provider.
    public class mainfunc
    {
        object QueryValue(string sql, params object[] values)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["POS"];
            using (DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection())
            {
                connection.ConnectionString = settings.ConnectionString;
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                // Each value is bound as p0, p1 and so on in argument order, so the SQL refers to
                // them as @p0, @p1 in that same order.
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "p" + i;
                    parameter.Value = values[i];
                    command.Parameters.Add(parameter);
                }
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public string ISDBNULLT(object value)
        {
            return value == null || value is DBNull ? "" : value.ToString();
        }

        public int CheckUserMenu(string userId, string sel)
        {
            // Gives the number of matching rows, so 0 means the user lacks that menu, and a null
            // sel is sent as an empty string.
            return Convert.ToInt32(QueryValue("select count(*) from dbo.SYS_USERMENU where USER_ID = @p0 and MENU_ID = @p1", userId, sel ?? ""));
        }

        public string GetUserNO_STORE(string userId)
        {
            return ISDBNULLT(QueryValue("select NO_STORE from dbo.SYS_USERDAT where USER_ID = @p0", userId));
        }

        public string GetUserNO_STORE_HQ(string userId)
        {
            return ISDBNULLT(QueryValue("select NO_STORE_HQ from dbo.SYS_USERDAT where USER_ID = @p0", userId));
        }

        public dblib.cPOS_NM_STORE GetPOS_NM_STORE(dblib.cPOS_NM_STORE store)
        {
            store.NM_STORE = ISDBNULLT(QueryValue("select NM_STORE from dbo.POS_storedat where NO_STORE = @p0", store.NO_STORE));
            return store;
        }

        public dblib.cPOS_NM_STORE GetPOS_NO_STORE(dblib.cPOS_NM_STORE store)
        {
            store.NO_STORE = ISDBNULLT(QueryValue("select NO_STORE from dbo.POS_storedat where NM_STORE = @p0", store.NM_STORE));
            return store;
        }
    }
}
