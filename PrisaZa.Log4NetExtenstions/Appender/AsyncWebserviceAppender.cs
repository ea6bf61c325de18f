/*
 * Sends each log message, trimmed, as the single @LogMessage parameter of a stored procedure call
 * made through WSDB2. The configured CommandText, connection string and two timeouts feed every
 * call, and failures go to the appender's ErrorHandler instead of propagating.
 */
using System;
using System.Data;
using log4net.Appender;
using log4net.Core;
using EZWebserviceWrapper;

namespace PrisaZa.Log4NetExtenstions.Appender {
    /// <summary>
    /// Asynchronous log4Net appender that uses EZ.WebserviceWrapper to call stored procedure.
    /// </summary>
    public class AsyncWebserviceAppender : AsyncAppender {

        /// <summary>
        /// Both timeouts default to 20 unless configuration sets them.
        /// </summary>
        public AsyncWebserviceAppender() {
            WsTimeout = 20;
            DbConnectionTimeout = 20;
        }

        public string CommandText { get; set; }
        public int DbConnectionTimeout { get; set; }
        public string ServiceConnectionString { get; set; }
        public int WsTimeout { get; set; }

        protected override void Send(string message) {
            try {
                message = message.Trim();

                // A new WSDB2 is built for each message, and CommandText is prefixed with EXEC.
                var webService = new WSDB2(ServiceConnectionString, String.Format("EXEC {0}", CommandText), WsTimeout, DbConnectionTimeout);
                webService.InitializeWSDataSet();
                webService.Parameters.Add(new WSDBParameter("@LogMessage", message, SqlDbType.VarChar, ParameterDirection.Input, 8000));
                webService.Execute();

            } catch (Exception e) {

                ErrorHandler.Error("Unable to send message.", e, ErrorCode.WriteFailure);
            }
        }
    }
}
