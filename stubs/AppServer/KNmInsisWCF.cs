// Stand-in application server: every answer is computed from the input and one in-memory
// SQLite database per process. It checks no real account (a sign-in stand-in).
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.Text;
    using Mono.Data.Sqlite;
    using KNmInsisBD.ServiceReference;

    /// <summary>
    /// Servicio IKNmInsisWCF de prueba, una instancia por sesion.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KNmInsisWCF : IKNmInsisWCF
    {
        static readonly SqliteConnection db = Open();
        static readonly Dictionary<string, long> numeros = new Dictionary<string, long>();

        /// <summary>
        /// Datos de la empresa actual del servidor (AsignaEmpresa).
        /// </summary>
        public static object[] Empresa;

        bool sesion;
        int procesados;

        static SqliteConnection Open()
        {
            SqliteConnection cn = new SqliteConnection("Data Source=:memory:");
            cn.Open();
            Command("create table ADI_KNmInsis (CodProg text primary key, Path text, Salidas integer default 0)", cn).ExecuteNonQuery();
            return cn;
        }

        static SqliteCommand Command(string sql, SqliteConnection cn, params object[] values)
        {
            SqliteCommand cmd = new SqliteCommand(sql, cn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            return cmd;
        }

        static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        void Check()
        {
            if (!sesion)
                throw new FaultException("Sesion no iniciada");
        }

        /// <summary>
        /// Filas de la consulta como texto: una linea por fila, valores separados por tab.
        /// </summary>
        static string Rows(string sql, int count, object first, out int recs)
        {
            StringBuilder text = new StringBuilder();
            recs = 0;
            lock (db)
                using (SqliteDataReader reader = Command(sql, db).ExecuteReader())
                    while ((count < 0 || recs < count) && reader.Read())
                    {
                        if (first != null && Convert.ToString(reader.GetValue(0)) != Convert.ToString(first))
                            continue;
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        text.Append(string.Join("\t", values)).Append('\n');
                        recs++;
                    }
            return text.ToString();
        }

        /// <summary>
        /// Una columna de la consulta, valores separados por ';'.
        /// </summary>
        static string Joined(string sql, int column)
        {
            List<string> names = new List<string>();
            lock (db)
                using (SqliteDataReader reader = Command(sql, db).ExecuteReader())
                    while (reader.Read())
                        names.Add(reader.GetString(column));
            return string.Join(";", names);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            sesion = pDataIN.Length > 1 && !string.IsNullOrEmpty(Convert.ToString(pDataIN[0])) && !string.IsNullOrEmpty(Convert.ToString(pDataIN[1]));
            pDataOUT = sesion ? new object[] { pDataIN[0] } : new object[0];
            pStError = sesion ? "" : "Usuario o clave invalida";
            return sesion ? 1 : 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Check();
            List<object> values = new List<object>();
            pStError = "";
            try
            {
                lock (db)
                    using (SqliteDataReader reader = Command(Convert.ToString(pDataIN[0]), db).ExecuteReader())
                    {
                        while (reader.Read())
                            for (int i = 0; i < reader.FieldCount; i++)
                                values.Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
                        if (reader.FieldCount == 0)
                            values.Add(reader.RecordsAffected);
                    }
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 0;
            }
            pDataOUT = values.ToArray();
            return 1;
        }

        public DateTime BuscarFechaServidor()
        {
            Check();
            lock (db)
                return DateTime.Parse((string)Command("select datetime('now', 'localtime')", db).ExecuteScalar());
        }

        public object AS_GetProviderNames()
        {
            Check();
            return Joined("select name from sqlite_master where type = 'table'", 0);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Check();
            return Rows(string.IsNullOrEmpty(CommandText) ? "select * from " + Table(ProviderName) : CommandText, Count, null, out RecsOut);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Check();
            ErrorCount = 0;
            foreach (string line in Convert.ToString(Delta).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] values = line.TrimEnd('\r').Split('\t');
                string[] names = new string[values.Length];
                for (int i = 0; i < values.Length; i++)
                    names[i] = "@p" + i;
                try
                {
                    lock (db)
                        Command("insert into " + Table(ProviderName) + " values (" + string.Join(", ", names) + ")", db, values).ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            }
            return null;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Check();
            return Joined("pragma table_info(" + Table(ProviderName) + ")", 1);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Check();
            int recs;
            return Rows("select * from " + Table(ProviderName), -1, Row, out recs);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Check();
            return string.Join(";", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Check();
            lock (db)
                OwnerData = Command(CommandText, db).ExecuteNonQuery();
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Check();
            lock (db)
                Command("insert or ignore into ADI_KNmInsis (CodProg) values (@p0); update ADI_KNmInsis set Salidas = Salidas + 1 where CodProg = @p0", db, pStCodProg).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Check();
            pDataOUT = new object[pArrPrograma.Length];
            lock (db)
                for (int i = 0; i < pArrPrograma.Length; i++)
                    pDataOUT[i] = Convert.ToString(Command("select Path from ADI_KNmInsis where CodProg = @p0", db, pArrPrograma[i]).ExecuteScalar());
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Check();
            string key = pDataIN[0] + "." + pDataIN[1];
            long actual = Convert.ToInt64(pDataIN[2]), last;
            lock (numeros)
            {
                numeros.TryGetValue(key, out last);
                if (actual != last)
                    return 0;
                numeros[key] = actual + 1;
                return 1;
            }
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Check();
            Empresa = pDataIN;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Check();
            pDataOUT = pDataIN;
            return 1;
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStEror)
        {
            Check();
            procesados += pDataIn.Length;
            pDataOut = new object[] { pDataIn.Length };
            pStEror = "";
            return 1;
        }

        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            Check();
            pDataOut = new object[] { procesados };
            pStError = "";
            return 1;
        }
    } //// End of Class KNmInsisWCF
} //// End of namespace AppServer
