using System;
using KNmLICCSBD;

namespace Ejemplo
{
    /// <summary>
    /// Hace la parte del cliente COM: crea KNmLICCS, se conecta, inicia sesion y pide la fecha.
    /// Argumentos: host, puerto, usuario, clave.
    /// </summary>
    public static class Programa
    {
        public static void Main(string[] args)
        {
            KNmLICCS cliente = new KNmLICCS();
            cliente.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            int resultado = cliente.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + resultado + " " + error);
            if (resultado == 0)
                Console.WriteLine("BuscarFechaServidor: " + cliente.BuscarFechaServidor());
            cliente.Dispose();
        }
    }
}
