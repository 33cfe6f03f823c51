/*
 * Reads, searches, saves and deletes resident rows in a PostgreSQL database through Npgsql, using
 * the conn field and the dtq, OpenConn and CloseConn members inherited from Basedb. The properties
 * mirror columns of the residentes table. Both constructors run limpea first, so a missing row or
 * a failed read leaves a blank object. The search methods build SQL text and return DataTables
 * limited to rows with activo=1. graba sends the fields to the stored procedure spresidente_graba
 * and keeps the id it returns, and elimina deletes the row by idresidente.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Npgsql;
using NpgsqlTypes;


namespace importa
{
    public class residentes : Basedb
    {
        public long idresidente { get; set; }
        public string nombre { get; set; }
        public long idcasa { get; set; }
        public string auto { get; set; }
        public string placa { get; set; }
        public string obs { get; set; }
        public short picol { get; set; }
        public int idfoto { get; set; }
        public short muestra { get; set; }
        /// <summary>
        /// Holds the numeric tag that ltXtag and TagDuplicado compare against the passw column.
        /// </summary>
        public int passw { get; set; }
        public string f_alta { get; set; }
        public System.Drawing.Bitmap fotoPer { get; set; }
        public short cambioPer { get; set; }

        public residentes()
        {
            limpea();
        }

        /// <summary>
        /// If no row matches, every field keeps the limpea defaults and idresidente stays 0.
        /// </summary>
        public residentes(long idr)
        {
            string cta;
            DataTable dt = new DataTable();
            limpea();
            try
            {

                cta = "SELECT * FROM residentes where idresidente =" + idr.ToString() + ";";
                dt = dtq(cta, "clsresidentes");

                if (dt.Rows.Count > 0)
                {
                    // Each value goes through ToString before Convert, so a DBNull becomes "" and
                    // Convert throws, which sends control to the catch. idcasa goes through
                    // Convert.ToInt32, so a value outside the int range also throws.
                    this.idresidente = Convert.ToInt64(dt.Rows[0]["idresidente"].ToString());
                    this.nombre = dt.Rows[0]["nombre"].ToString();
                    this.auto = dt.Rows[0]["auto"].ToString();
                    this.idcasa = Convert.ToInt32(dt.Rows[0]["idcasa"].ToString());
                    this.placa = dt.Rows[0]["placa"].ToString();
                    this.obs = dt.Rows[0]["obs"].ToString();
                    // Keeps the first ten characters, the date; a shorter value throws, and the
                    // catch below clears every field.
                    this.f_alta = dt.Rows[0]["f_alta"].ToString().Substring(0, 10);
                    this.picol = Convert.ToInt16(dt.Rows[0]["picol"].ToString());
                    this.idfoto = Convert.ToInt32(dt.Rows[0]["idfoto"].ToString());
                    this.muestra = Convert.ToInt16(dt.Rows[0]["muestra"].ToString());
                    this.passw = Convert.ToInt32(dt.Rows[0]["passw"].ToString());

                }
            }
            catch (Exception ez)
            {
                string cx = ez.ToString();
                // Any failure partway through the read resets the fields, so a half-filled object
                // never comes out of the constructor.
                limpea();
            }

        }

        /// <summary>
        /// Sets picol and muestra to 1 and the other numbers and strings to 0 or "", but leaves
        /// f_alta and fotoPer unchanged.
        /// </summary>
        private void limpea()
        {
            idresidente = 0;
            nombre = "";
            auto = "";
            idcasa = 0;
            placa = "";
            obs = "";
            picol = 1;
            idfoto = 0;
            muestra = 1;
            passw = 0;
            cambioPer = 0;
        }

        /// <summary>
        /// Doubles each single quote so the text stays inside a SQL string literal, so D'ARC
        /// becomes D''ARC. A null argument throws.
        /// </summary>
        private static string escapa(string texto)
        {
            return texto.Replace("'", "''");
        }

        public DataTable listadoXcasa(long idcasa)
        {
            DataTable dt = new DataTable();
            string cta = "select * from residentes where idcasa=" + idcasa.ToString() + " and activo=1 order by nombre";
            dt = dtq(cta, "clsResidentes");
            return dt;
        }

        /// <summary>
        /// Despite the parameter, this reads the concepto column of the conceptos table.
        /// </summary>
        public DataTable residenteXid(int id)
        {
            DataTable dt = new DataTable();
            string cta = "select concepto from conceptos where idconcepto = " + id.ToString() + ";";
            dt = dtq(cta, "clsResidentes");
            return dt;
        }

        /// <summary>
        /// The input is upper-cased and trimmed, then cut at its first space. Both parts must
        /// appear anywhere in nombre, case-insensitively. For example, " juan perez lopez " gives
        /// sdir1 "JUAN" and sdir2 " PEREZ LOPEZ", which is trimmed to "PEREZ LOPEZ". An empty input
        /// lists every active resident.
        /// </summary>
        public DataTable ltXnombre(string sdir1)
        {
            DataTable dts = new DataTable();
            sdir1 = sdir1.ToUpper();
            sdir1 = sdir1.Trim();
            string cta, sdir2;
            int t = 0;
            // After the loop, t is the index of the first space, or the length of the string if
            // there is none.
            for (t = 0; t < sdir1.Length; t++)
            {
                if (sdir1.Substring(t, 1) == " ") break;
            }
            if (t < sdir1.Length)
            {
                sdir2 = sdir1.Substring(t, (sdir1.Length - t));
                sdir1 = sdir1.Substring(0, t);
            }
            else sdir2 = "";
            if (sdir1.Length == 0)
                cta = "select * from residentes where activo = 1 ORDER BY nombre;";
            else
                if (sdir1.Length > 0 && sdir2.Length == 0)
                    cta = "select * from residentes where nombre ilike '%" + escapa(sdir1.Trim()) + "%' and activo = 1 ORDER BY nombre;";
                else
                    cta = "select * from residentes where nombre ilike '%" + escapa(sdir1.Trim()) + "%' and nombre ilike '%" + escapa(sdir2.Trim()) + "%' and activo = 1 ORDER BY nombre;";

            dts = dtq(cta, "clsResidentes");
            return dts;
        }

        /// <summary>
        /// Matches any part of the plate, ignoring case, among active rows, with no ordering.
        /// </summary>
        public DataTable ltXplaca(string placa)
        {
            DataTable dts = new DataTable();
            string cta = "select * from residentes where placa ilike '%" + escapa(placa) + "%' and activo=1";
            dts = dtq(cta, "clsResidentes");
            return (dts);
        }

        /// <summary>
        /// If the input is not a number, the method returns a DataTable with no columns and no
        /// rows. On a match, the join adds the house's picol as picasa and its direccion.
        /// </summary>
        public DataTable ltXtag(string ltag)
        {
            DataTable dts = new DataTable();
            long ntag;
            if (ltag.Length > 0 && long.TryParse(ltag.Trim(), out ntag))
            {
                string cta = "select r.*,c.picol as picasa,c.direccion from residentes r inner join casas c on r.idcasa=c.idcasa where r.passw = " + ntag.ToString() + " and r.activo=1";
                dts = dtq(cta, "clsResidentes");
            }
            return (dts);
        }

        public DataTable ltTags()
        {
            DataTable dts = new DataTable();
            string cta = "select * from residentes where activo=1";
            dts = dtq(cta, "clsResidentes");
            return (dts);
        }

        /// <summary>
        /// The current idresidente is excluded, so saving a resident again with its own tag is not
        /// reported as a duplicate. Zero, negative values and numbers beyond the int range all
        /// parse to 0 or fail, which gives false. For example, with tag "123" and idresidente 5,
        /// true means another active resident or any trabajadores row has passw 123.
        /// </summary>
        public bool TagDuplicado(string ltag)
        {
            DataTable dts = new DataTable();
            string cta;
            // An empty or non-numeric string gives false.
            int ltage;
            int.TryParse(ltag, out ltage);
            if (ltag.Length > 0 && ltage > 0)
            {
                cta = "select passw from residentes where passw = " + ltage.ToString() + " and activo=1 and idresidente <> " + this.idresidente.ToString(); ;
                dts = dtq(cta, "clsResidentes");
                if (dts.Rows.Count > 0) return true;
                // This check does not filter trabajadores on activo.
                cta = "select passw from trabajadores where passw = " + ltage.ToString() + ";";
                dts = dtq(cta, "clsResidentes");
                if (dts.Rows.Count > 0) return true;
                return false;
            }
            else return false;
        }

        /// <summary>
        /// Returns true without doing any work.
        /// </summary>
        public bool actualizaEnPi()
        {
            return true;
        }

        /// <summary>
        /// Returns 0 without touching the database when the name is shorter than four characters.
        /// nombre, auto, placa and obs are sent upper-cased, and widusuario and wcasetalog are
        /// always sent as 0.
        /// </summary>
        public long graba()
        {
            try
            {
                if (nombre.Length < 4) return 0;
                OpenConn();
                // The transaction is opened on conn before the command runs and is committed only
                // after ExecuteScalar succeeds.
                NpgsqlTransaction tran = conn.BeginTransaction();

                var command = new NpgsqlCommand("spresidente_graba", conn);
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.Add("widresidente", NpgsqlDbType.Bigint).Value = this.idresidente;
                command.Parameters.Add("wnombre", NpgsqlDbType.Text).Value = this.nombre.ToUpper();
                command.Parameters.Add("widcasa", NpgsqlDbType.Bigint).Value = this.idcasa;
                command.Parameters.Add("wauto", NpgsqlDbType.Text).Value = this.auto.ToUpper();
                command.Parameters.Add("wplaca", NpgsqlDbType.Text).Value = this.placa.ToUpper();
                command.Parameters.Add("wpicol", NpgsqlDbType.Smallint).Value = this.picol;
                command.Parameters.Add("widfoto", NpgsqlDbType.Integer).Value = this.idfoto;
                command.Parameters.Add("wobs", NpgsqlDbType.Text).Value = this.obs.ToUpper();
                command.Parameters.Add("wmuestra", NpgsqlDbType.Smallint).Value = this.muestra;
                command.Parameters.Add("wpassw", NpgsqlDbType.Integer).Value = this.passw;
                command.Parameters.Add("widusuario", NpgsqlDbType.Bigint).Value = 0;
                command.Parameters.Add("wcasetalog", NpgsqlDbType.Integer).Value = 0;


                // The scalar is converted through Int32, so an id above the int range throws and
                // the method returns 0.
                long id = Convert.ToInt32(command.ExecuteScalar());
                tran.Commit();
                // The returned id is stored in idresidente, which is what the method returns; a
                // caught failure returns 0.
                this.idresidente = id;
                this.CloseConn();
            }
            catch (Exception ex)
            {
                string m = ex.ToString();
                CloseConn();
                return 0;
            }
            return idresidente;
        }

        /// <summary>
        /// Does nothing for ids below 1. A caught failure closes the connection and leaves
        /// idresidente unchanged.
        /// </summary>
        public void elimina()
        {
            try
            {
                if (this.idresidente < 1) return;
                OpenConn();
                NpgsqlTransaction tran = conn.BeginTransaction();

                var command = new NpgsqlCommand("delete from residentes where idresidente=" + this.idresidente.ToString(), conn);
                command.CommandType = CommandType.Text;

                // A DELETE returns no rows, so ExecuteScalar yields null and Convert gives 0,
                // which leaves the object unsaved.
                long id = Convert.ToInt32(command.ExecuteScalar());
                tran.Commit();
                this.idresidente = id;
                this.CloseConn();
            }
            catch (Exception ex)
            {
                string m = ex.ToString();
                CloseConn();
            }
        }


    }
}
