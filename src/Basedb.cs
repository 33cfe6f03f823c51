/*
 * Base for data-access classes that opens a new PostgreSQL connection for each query and fills a
 * DataTable. The connection is closed even when the query throws.
 */
using System;
using System.Data;
using Npgsql;

namespace importa
{
    public class Basedb
    {
        protected NpgsqlConnection conn;

        protected void OpenConn()
        {
            // The variable is read on every open, so changing it between calls redirects later
            // queries; a local default is used when it is unset.
            conn = new NpgsqlConnection(Environment.GetEnvironmentVariable("IMPORTA_DB") ?? "Host=localhost;Username=postgres;Database=importa");
            conn.Open();
        }

        protected void CloseConn()
        {
            if (conn != null) conn.Close();
        }

        /// <summary>
        /// Runs the query and returns its rows in a DataTable named after the calling class.
        /// </summary>
        protected DataTable dtq(string query, string name)
        {
            DataTable dt = new DataTable(name);
            OpenConn();
            try
            {
                new NpgsqlDataAdapter(query, conn).Fill(dt);
            }
            finally
            {
                CloseConn();
            }
            return dt;
        }
    }
}
