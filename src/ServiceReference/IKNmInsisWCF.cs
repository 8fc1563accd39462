using System;
using System.ServiceModel;
using System.CodeDom.Compiler;

namespace KNmInsisBD.ServiceReference
{
    /// <summary>
    /// Interfaz del servidor de aplicaciones de valrevia.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://valrevia", ConfigurationName = "ServiceReference.IKNmInsisWCF", SessionMode = System.ServiceModel.SessionMode.Required)]
    public interface IKNmInsisWCF
    {        
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/AS_ApplyUpdates", ReplyAction = "http://valrevia/IKNmInsisWCF/AS_ApplyUpdatesResponse")]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]   
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/AS_GetRecords", ReplyAction = "http://valrevia/IKNmInsisWCF/AS_GetRecordsResponse")]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/AS_DataRequest", ReplyAction = "http://valrevia/IKNmInsisWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/AS_GetProviderNames", ReplyAction = "http://valrevia/IKNmInsisWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/AS_GetParams", ReplyAction = "http://valrevia/IKNmInsisWCF/AS_GetParamsResponse")]
        object AS_GetParams(string ProviderName, ref object OwnerData);        

        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/AS_RowRequest", ReplyAction = "http://valrevia/IKNmInsisWCF/AS_RowRequestResponse")]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);       

        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/AS_Execute", ReplyAction = "http://valrevia/IKNmInsisWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);                

        /// <summary>
        /// Realiza el Login en el componente.
        /// </summary>
        /// <param name="pDataIN">Entrada de datos.</param>
        /// <param name="pDataOUT">Salida de datos.</param>
        /// <param name="pStError">Texto de error.</param>
        /// <returns>True o false segun el resultado.</returns>
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/ProgramLogin", ReplyAction = "http://valrevia/IKNmInsisWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        /// <summary>
        /// Metodo generico.
        /// </summary>
        /// <param name="pDataIN">Datos de entrada.</param>
        /// <param name="pDataOUT">Datos de retorno.</param>
        /// <returns>Resultado del procesamiento.</returns>
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/Generic", ReplyAction = "http://valrevia/IKNmInsisWCF/GenericResponse")]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        /// <summary>
        /// Obtiene la fecha del servidor SQL.
        /// </summary>
        /// <returns>Fecha del servidor.</returns>
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/BuscarFechaServidor", ReplyAction = "http://valrevia/IKNmInsisWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        /// <summary>
        /// Actualiza las Salidas de ADI_KNmInsis.
        /// </summary>
        /// <param name="pStCodProg">Codigo del programa.</param>
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/ActualizarSalidas", ReplyAction = "http://valrevia/IKNmInsisWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        /// <summary>
        /// Obtiene el path de un programa arreglo.
        /// </summary>
        /// <param name="pArrPrograma">Datos de entrada: arreglo de codigos de programa.</param>
        /// <param name="pStParams">Parametros adicionales.</param>
        /// <param name="pStTipUsua">Tipo de usuario.</param>
        /// <param name="pStCodUsua">Codigo de usuario.</param>
        /// <param name="pDataOUT">Arreglo con los paths.</param>
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/BuscarPathProgramaArreglo", ReplyAction = "http://valrevia/IKNmInsisWCF/BuscarPathProgramaArregloResponse")]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        /// <summary>
        /// Genera el numero de Tiquete.
        /// </summary>
        /// <param name="pDataIN">Datos de entrada: tabla, columna y numero actual.</param>
        /// <returns>Operacion: 1=ok, 0=error.</returns>
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/GenerarRMT", ReplyAction = "http://valrevia/IKNmInsisWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        /// <summary>
        /// Asigna los datos de empresa al componente.
        /// </summary>
        /// <param name="pDataIN">Datos de empresa.</param>
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/AsignaEmpresa", ReplyAction = "http://valrevia/IKNmInsisWCF/AsignaEmpresaResponse")]
        void AsignaEmpresa(object[] pDataIN);

        /// <summary>
        /// Ejecuta una sentencia SQL.
        /// </summary>
        /// <param name="pDataIN">Sentencia SQL.</param>
        /// <param name="pDataOUT">Datos en caso de select.</param>
        /// <param name="pStError">Texto de error.</param>
        /// <returns>Operacion: 1=ok, 0=error.</returns>
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/EjecutarSQL", ReplyAction = "http://valrevia/IKNmInsisWCF/EjecutarSQLResponse")]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);

        /// <summary>
        /// Metodo generico: procesar.
        /// </summary>
        /// <param name="pDataIn">Arreglo de datos.</param>
        /// <param name="pDataOut">Arreglo de salida.</param>
        /// <param name="pStEror">Texto de error.</param>
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/procesar", ReplyAction = "http://valrevia/IKNmInsisWCF/procesarResponse")]
        int procesar(object[] pDataIn, out object[] pDataOut, out string pStEror);

        /// <summary>
        /// Metodo generico: progreso.
        /// </summary>
        /// <param name="pDataIn">Arreglo de datos.</param>
        /// <param name="pDataOut">Arreglo de salida.</param>
        /// <param name="pStError">Texto de Error.</param>
        [ServiceKnownType(typeof(object[]))]
        [OperationContractAttribute(Action = "http://valrevia/IKNmInsisWCF/progreso", ReplyAction = "http://valrevia/IKNmInsisWCF/progresoResponse")]
        int progreso(object[] pDataIn, out object[] pDataOut, out string pStError);
    } ////End of interface IKNmInsisWCF
}
