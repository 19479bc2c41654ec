/*
 * Runs SQL text against the database named by the Master connection string and returns the rows in
 * a new DataTable.
 */
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace IxteRix.Common
{
    /// <summary>
    /// 数据库访问：连接字符串为 App.config 中的 Master
    /// </summary>
    public class DataBaseHelper
    {
        /// <summary>
        /// 执行查询，结果放入 dt；出错时异常交给调用者
        /// </summary>
        public static void ExMasterSql(string sql, out DataTable dt)
        {
            dt = new DataTable();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.ConnectionStrings["Master"].ConnectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(sql, connection))
            {
                // Fill opens the closed connection itself and closes it afterwards. The using
                // blocks release both objects even when Fill throws.
                adapter.Fill(dt);
            }
        }
    }
}
