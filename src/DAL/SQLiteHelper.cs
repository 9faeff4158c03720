/*
 * Thin helpers over System.Data.SQLite used by DbContext, DbTable and DataPatcher. The callers hand
 * in a new, closed connection inside a using block; these helpers open it when needed and leave the
 * closing to the caller's using.
 */
using System.Data;
using System.Data.SQLite;

namespace Selvovio.DBUtility.SQLite
{
    public class SQLiteHelper
    {
        public static SQLiteCommand CreateCommand(SQLiteConnection connection, string commandText, params SQLiteParameter[] commandParameters)
        {
            SQLiteCommand cmd = new SQLiteCommand(commandText, connection);
            if (commandParameters != null)
            {
                cmd.Parameters.AddRange(commandParameters);
            }
            return cmd;
        }

        public static int ExecuteNonQuery(SQLiteCommand cmd)
        {
            OpenConnection(cmd);
            return cmd.ExecuteNonQuery();
        }

        public static DataSet ExecuteDataset(SQLiteCommand cmd)
        {
            OpenConnection(cmd);
            DataSet ds = new DataSet();
            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
            {
                da.Fill(ds);
            }
            return ds;
        }

        private static void OpenConnection(SQLiteCommand cmd)
        {
            if (cmd.Connection.State != ConnectionState.Open)
            {
                cmd.Connection.Open();
            }
        }
    }
}
