// The COM client's part: what a MIDAS client of KNmParEnBD.KNmParEn does, as a console program.
// Arguments: host port usuario clave [sql]
using System;
using KNmParEnBD;

/// <summary>
/// Runs a console session with the application server through KNmParEn. It connects and logs in
/// from the arguments and exits with code 1 and the server's message if login does not return 1. It
/// prints the login data, server date, provider names and EMPLEADOS rows, then runs the optional
/// fifth argument as SQL.
/// </summary>
class Program
{
    static int Main(string[] args)
    {
        KNmParEn servidor = new KNmParEn();
        servidor.Set_Appserver(args[0], args[1]);
        object datos;
        string error;
        if (servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error) != 1)
        {
            Console.WriteLine(error);
            return 1;
        }
        Console.WriteLine("Login: " + Texto(datos));
        Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
        Console.WriteLine("Proveedores: " + Texto(servidor.AS_GetProviderNames()));
        int registros;
        object parametros = DBNull.Value, propietario = null;
        object empleados = servidor.AS_GetRecords("EMPLEADOS", -1, out registros, 0, null, ref parametros, ref propietario);
        Console.WriteLine("EMPLEADOS (" + registros + "):");
        foreach (object fila in (object[])empleados)
            Console.WriteLine("  " + Texto(fila));
        if (args.Length > 4)
        {
            if (servidor.EjecutarSQL(new object[] { args[4] }, out datos, out error) != 1)
                Console.WriteLine("Error: " + error);
            else
                foreach (object fila in (object[])datos)
                    Console.WriteLine("  " + Texto(fila));
        }
        servidor.Dispose();
        return 0;
    }

    static string Texto(object valor)
    {
        // Flattens nested arrays recursively and joins their elements with " | ", so a row
        // {"ADMIN", "Administrador"} prints as "ADMIN | Administrador". Any other value, null
        // included, goes through Convert.ToString.
        return valor is object[] arreglo ? string.Join(" | ", Array.ConvertAll(arreglo, Texto)) : Convert.ToString(valor);
    }
}
