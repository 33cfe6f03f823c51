/*
 * Builds a resident from four command-line arguments, converting the second to long and the fourth
 * to int, so missing or non-numeric arguments throw before anything is saved. It then reloads the
 * saved row through the id-taking constructor and prints each search result through Muestra.
 */
using System;
using System.Data;
using System.Linq;
using importa;

namespace example
{
    // Saves the resident given as: name, house id, plate, tag; then shows what the searches find.
    class Program
    {
        static void Main(string[] args)
        {
            residentes r = new residentes();
            r.nombre = args[0];
            r.idcasa = Convert.ToInt64(args[1]);
            r.placa = args[2];
            r.passw = Convert.ToInt32(args[3]);
            long id = r.graba();

            residentes c = new residentes(id);
            Console.WriteLine("saved: " + c.idresidente + " " + c.nombre + ", house " + c.idcasa + ", plate " + c.placa + ", tag " + c.passw + ", since " + c.f_alta);
            Muestra("ltXnombre", r.ltXnombre(args[0]));
            Muestra("ltXplaca", r.ltXplaca(args[2]));
            // The tag search and the duplicate check get the raw argument text, not the parsed
            // int.
            Muestra("ltXtag", r.ltXtag(args[3]));
            Console.WriteLine("TagDuplicado: " + r.TagDuplicado(args[3]));
        }

        static void Muestra(string titulo, DataTable dt)
        {
            // Each row prints its values in column order, joined by bars; database nulls print as
            // empty text.
            Console.WriteLine(titulo + ": " + dt.Rows.Count + " row(s)");
            foreach (DataRow f in dt.Rows)
                Console.WriteLine("  " + string.Join(" | ", f.ItemArray.Select(v => v.ToString())));
        }
    }
}
