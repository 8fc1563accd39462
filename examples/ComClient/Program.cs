namespace ComClient
{
    using System;
    using KNmInsisBD;

    /// <summary>
    /// La parte del cliente COM: crea el componente, conecta, inicia sesion y ejecuta una sentencia.
    /// Uso: ComClient.exe HOST:PORT SERVICIO USUARIO CLAVE "SENTENCIA"
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            KNmInsis knm = new KNmInsis();
            knm.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            int login = knm.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + error);
            if (login == 1)
            {
                int resultado = knm.EjecutarSQL(new object[] { args[4] }, out datos, out error);
                Console.WriteLine("EjecutarSQL: " + resultado + " " + error);
                foreach (object valor in (object[])datos)
                    Console.WriteLine(valor);
            }
            knm.Dispose();
        }
    } //// End of Class Program
} //// End of namespace ComClient
