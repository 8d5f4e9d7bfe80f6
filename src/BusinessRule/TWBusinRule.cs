/*
 * Reads print-template rows from PostgreSQL. One query filters module templates by module ID and
 * report type using parameters. The other two append the model's SQLEx condition to a base query.
 * All three go through Fill, which opens a new connection from Global_Var.ConnectionString on each
 * call.
 */
using System.Data;

using Npgsql;

using DBComTables.Sys;

namespace BusinessRule
{
    public class TWBusinRule
    {
        /// <summary>
        /// 模块的有效打印模板
        /// </summary>
        /// <param name="CommID">模块ID</param>
        /// <param name="RepType">报表类型</param>
        public DataTable System_UseRep_ListFilter(int CommID, string RepType)
        {
            // Deleted rows are excluded, and rows are ordered by UseRepID so that row 0 is the
            // lowest-ID live template.
            NpgsqlCommand cmd = new NpgsqlCommand("select * from Tb_System_UseRep where CommID = @CommID and RepType = @RepType and IsDelete = 0 order by UseRepID");
            cmd.Parameters.AddWithValue("CommID", CommID);
            // A null RepType is sent as an empty string.
            cmd.Parameters.AddWithValue("RepType", RepType ?? "");
            return Fill(cmd);
        }

        public DataTable System_UseRep_Base_Filter(ref TbSystemUseRep model)
        {
            // "where 1 = 1" lets SQLEx begin with " and …"; a null SQLEx adds nothing, so every
            // row is returned.
            return Fill(new NpgsqlCommand("select * from Tb_System_UseRep where 1 = 1" + model.SQLEx));
        }

        public DataTable System_Report_Base_Filter(ref TbSystemReport model)
        {
            return Fill(new NpgsqlCommand("select * from Tb_System_Report where 1 = 1" + model.SQLEx));
        }

        DataTable Fill(NpgsqlCommand cmd)
        {
            DataTable dt = new DataTable();
            using (NpgsqlConnection conn = new NpgsqlConnection(Common.Global_Var.ConnectionString))
            {
                cmd.Connection = conn;
                // The adapter opens the closed connection for the fill and closes it again; using
                // then disposes it.
                new NpgsqlDataAdapter(cmd).Fill(dt);
            }
            cmd.Dispose();
            return dt;
        }
    }
}
