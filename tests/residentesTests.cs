/*
 * xUnit tests for residentes that write rows directly with parameterized SQL and then check what
 * residentes loads, saves, deletes, lists and flags as duplicate. Alta inserts a resident, active
 * unless activo is 0, and returns its generated id. Each test uses its own house ids and names so
 * its rows stay apart from the others in the shared database.
 */
using System;
using System.Data;
using System.Linq;
using Npgsql;
using Xunit;

namespace importa.Tests
{
    // One class, so the tests run one at a time against the database that IMPORTA_DB names.
    public class residentesTests
    {
        /// <summary>
        /// A fixed date lets CargaPorId compare the loaded f_alta with a known short date string.
        /// </summary>
        static readonly DateTime fecha = new DateTime(2026, 12, 14, 10, 30, 0);

        /// <summary>
        /// Opens its own connection for each call and returns the first column of the first row,
        /// which is how the inserted ids and the counts come back.
        /// </summary>
        static object Sql(string cta, params object[] valores)
        {
            using (var conn = new NpgsqlConnection(Environment.GetEnvironmentVariable("IMPORTA_DB")))
            {
                conn.Open();
                var command = new NpgsqlCommand(cta, conn);
                // Unnamed parameters bind by position, so the values must follow the order of $1,
                // $2 and so on.
                foreach (object v in valores) command.Parameters.Add(new NpgsqlParameter { Value = v });
                return command.ExecuteScalar();
            }
        }

        static long Alta(string nombre, long idcasa, string placa, int passw, short activo = 1)
        {
            return (long)Sql("insert into residentes (nombre, idcasa, auto, placa, obs, f_alta, picol, idfoto, muestra, passw, activo)"
                + " values ($1, $2, '', $3, '', $4, 1, 0, 1, $5, $6) returning idresidente", nombre, idcasa, placa, fecha, passw, activo);
        }

        /// <summary>
        /// Keeps the row order, so comparing with an array also checks how results are sorted.
        /// </summary>
        static string[] Nombres(DataTable dt)
        {
            return dt.Rows.Cast<DataRow>().Select(f => f["nombre"].ToString()).ToArray();
        }

        [Fact]
        public void CargaPorId()
        {
            long id = Alta("CARLA MENDEZ", 11, "CAR-111", 111);
            residentes r = new residentes(id);
            Assert.Equal(id, r.idresidente);
            Assert.Equal("CARLA MENDEZ", r.nombre);
            Assert.Equal(11, r.idcasa);
            // Both sides use the current culture's short date format.
            Assert.Equal(fecha.ToShortDateString(), r.f_alta);
            Assert.Equal(111, r.passw);

            // A row whose columns are null fails to load: nothing is kept, not part of it.
            long vacio = (long)Sql("insert into residentes (nombre) values ($1) returning idresidente", "CARLA VACIA");
            Assert.Equal(0, new residentes(vacio).idresidente);
        }

        [Fact]
        public void Graba()
        {
            residentes r = new residentes { nombre = "ana lopez", idcasa = 3 };
            // The first save is expected to set idresidente and to store the name in upper case.
            long id = r.graba();
            Assert.True(id > 0);
            Assert.Equal(id, r.idresidente);
            Assert.Equal(3, r.idcasa);
            Assert.Equal("ANA LOPEZ", new residentes(id).nombre);

            r.nombre = "ana maria lopez";
            // A second save of the same object must update that row and keep its id, which the
            // count for house 3 confirms.
            Assert.Equal(id, r.graba());
            Assert.Equal("ANA MARIA LOPEZ", new residentes(id).nombre);
            Assert.Equal(1L, Sql("select count(*) from residentes where idcasa = 3"));

            // A resident with no house id is expected to return 0 instead of being saved.
            Assert.Equal(0, new residentes { nombre = "ana" }.graba());

            // A save that fails, here with the database out of reach, returns 0 and not the id.
            string db = Environment.GetEnvironmentVariable("IMPORTA_DB");
            Environment.SetEnvironmentVariable("IMPORTA_DB", "Host=127.0.0.1;Port=1;Username=postgres");
            try { Assert.Equal(0, r.graba()); }
            finally { Environment.SetEnvironmentVariable("IMPORTA_DB", db); }
            // The failed save leaves the object's id untouched.
            Assert.Equal(id, r.idresidente);
        }

        [Fact]
        public void Elimina()
        {
            long id = Alta("ELENA BORRA", 12, "", 0);
            residentes r = new residentes(id);
            r.elimina();
            // Deleting clears only the id; the other fields keep their values.
            Assert.Equal(0, r.idresidente);
            Assert.Equal(12, r.idcasa);
            Assert.Equal(0L, Sql("select count(*) from residentes where idresidente = $1", id));
        }

        [Fact]
        public void ListadoXcasa()
        {
            Alta("ZOE CASA", 20, "", 0);
            Alta("BETO CASA", 20, "", 0);
            Alta("IVAN CASA", 20, "", 0, 0);
            Alta("OTRA CASA", 21, "", 0);
            // IVAN is inactive and OTRA is in another house; BETO comes before ZOE although it was
            // inserted later, so results are sorted by name.
            Assert.Equal(new[] { "BETO CASA", "ZOE CASA" }, Nombres(new residentes().listadoXcasa(20)));
        }

        [Fact]
        public void LtXnombre()
        {
            Alta("XIMENA QUIROZ SOLIS", 22, "", 0);
            Alta("XIMENA ULLOA", 22, "", 0);
            Alta("XIMENA QUIROZ BAJA", 22, "", 0, 0);
            residentes r = new residentes();
            Assert.Equal(new[] { "XIMENA QUIROZ SOLIS", "XIMENA ULLOA" }, Nombres(r.ltXnombre("ximena")));
            // Surrounding spaces are ignored and every word must appear, in any order, so only the
            // active QUIROZ matches.
            Assert.Equal(new[] { "XIMENA QUIROZ SOLIS" }, Nombres(r.ltXnombre(" quiroz ximena ")));
            // An empty search returns every active resident.
            Assert.Equal(Sql("select count(*) from residentes where activo = 1"), (long)r.ltXnombre("").Rows.Count);
        }

        [Fact]
        public void LtXplaca()
        {
            Alta("PABLO PLACA", 23, "JKL-987", 0);
            Assert.Equal(new[] { "PABLO PLACA" }, Nombres(new residentes().ltXplaca("kl-98")));
            // A quote in the input must give an empty result, not a failed query.
            Assert.Empty(new residentes().ltXplaca("O'X").Rows);
        }

        [Fact]
        public void LtXtag()
        {
            Sql("insert into casas values ($1, $2, $3)", 50L, "CALLE CINCO 5", (short)2);
            Alta("TOMAS TAG", 50, "", 7001);
            // Spaces around the tag are ignored, and the result also carries the house's direccion
            // and picasa.
            DataTable dt = new residentes().ltXtag(" 7001 ");
            Assert.Equal(new[] { "TOMAS TAG" }, Nombres(dt));
            Assert.Equal("CALLE CINCO 5", dt.Rows[0]["direccion"]);
            Assert.Equal((short)2, dt.Rows[0]["picasa"]);
            // A non-numeric tag yields a table with no columns, meaning no query ran.
            Assert.Empty(new residentes().ltXtag("abc").Columns);
        }

        [Fact]
        public void LtTags()
        {
            long activo = Alta("LUIS ACTIVO", 24, "", 0);
            long baja = Alta("LUIS BAJA", 24, "", 0, 0);
            // Inactive residents must not appear in the tag list.
            var ids = new residentes().ltTags().Rows.Cast<DataRow>().Select(f => (long)f["idresidente"]).ToList();
            Assert.Contains(activo, ids);
            Assert.DoesNotContain(baja, ids);
        }

        [Fact]
        public void TagDuplicado()
        {
            long id = Alta("DORA TAG", 25, "", 8001);
            Alta("DORA BAJA", 25, "", 8004, 0);
            Sql("insert into trabajadores values ($1)", 8002);
            residentes r = new residentes();
            Assert.True(r.TagDuplicado("8001"));
            // When loaded with its own id, the resident's own tag does not count as a duplicate.
            Assert.False(new residentes(id).TagDuplicado("8001"));
            // Tags held in trabajadores count, while those of inactive residents do not.
            Assert.True(r.TagDuplicado("8002"));
            Assert.False(r.TagDuplicado("8004"));
            Assert.False(r.TagDuplicado(""));
            Assert.False(r.TagDuplicado("80a"));
        }

        [Fact]
        public void ResidenteXid()
        {
            Sql("insert into conceptos values ($1, $2)", 7, "VISITA");
            // residenteXid is expected to return the conceptos row with that id.
            Assert.Equal("VISITA", new residentes().residenteXid(7).Rows[0]["concepto"]);
        }
    }
}
