using System;
using System.Data;
using AlohaRelay.Config;
using EZWebserviceWrapper;
using NLog;
using System.Xml.Linq;

namespace AlohaRelay
{
    /// <summary>
    /// Handles the network status information sending to the data collector and the receiving of local ip address information
    /// </summary>
    class DCConnector
    {
        private static AlohaRelayConfiguration Config => AlohaRelayConfiguration.Instance;

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Sends the status information to the database, receives the local ip addresses of the controller
        /// </summary>
        /// <param name="queueLength">Actual memory queue length</param>
        /// <returns>The IP address of the local controller if it reveived it, null otherwise</returns>
        public IControllerInfo StatusExchange(int queueLength)
        {
            try
            {

                // Runs the stored procedure through the web service wrapper; the two 60 values are
                // passed as the wrapper's timeout arguments.
                WSDB2 webService = new WSDB2(Config.WSStatus, "EXEC [Data].[AlohaSpyRelay_StatusDataExchange] @InstanceID, @StatusData, @_ClientIP, @StatusOutput OUTPUT", 60, 60);
                webService.Parameters.Add(new WSDBParameter("@InstanceID", Config.InstanceID, SqlDbType.VarChar, ParameterDirection.Input, 50));
                // The status message is built from the current queue length and sent as XML,
                // capped at 2000 characters.
                webService.Parameters.Add(new WSDBParameter("@StatusData", Config.GetStatusMessage(queueLength), SqlDbType.Xml, ParameterDirection.Input, 2000));
                // The client IP is sent empty; this method never supplies it.
                webService.Parameters.Add(new WSDBParameter("@_ClientIP", string.Empty, SqlDbType.VarChar, ParameterDirection.Input, 50));
                // Output parameter that carries the StatusOutput XML back; it starts as null and
                // is read after Execute.
                webService.Parameters.Add(new WSDBParameter("@StatusOutput", null, SqlDbType.VarChar, ParameterDirection.Output, 2000));
                // Errors and reports from the wrapper are only logged, so a failure inside the
                // request is known here only through the output parse.
                webService.OnError += RequestError;
                webService.OnWarning += RequestReport;
                webService.OnInfo += RequestReport;
                webService.Execute();

                //Parsing the value in the output, which is ControllerIP

                XElement statusOutput = XDocument.Parse((string)webService.Parameters["@StatusOutput"].Value).Element("StatusOutput");
                // A reply without a StatusOutput root element yields null rather than an
                // exception.
                if (statusOutput != null)
                {
                    var resultIp = statusOutput.Attribute("ResultIP") == null ? string.Empty : statusOutput.Attribute("ResultIP")?.Value;
                    var controllerId = statusOutput.Attribute("ControllerID") == null ? string.Empty : statusOutput.Attribute("ControllerID")?.Value;

                    // Both the address and the ID must be present; a reply with only one of them
                    // is treated as no controller.
                    if (!string.IsNullOrEmpty(resultIp) && !string.IsNullOrEmpty(controllerId))
                    {
                        return new LocalControllerInfo() { Address = resultIp, ID = controllerId };
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure, including an unparsable or null output, is logged at Info level and
                // reported to the caller as null.
                _logger.Info($"Could not send network information and receive ip address from {Config.WSStatus}. Details: {ex.Message}");
                return null;
            }

            return null;
           
        }

        private static void RequestReport(string message)
        {
            _logger.Debug(message);
        }

        /// <summary>
        /// Either argument may be null or empty; each is logged on its own.
        /// </summary>
        private static void RequestError(string message, Exception exception)
        {
            if (!string.IsNullOrEmpty(message))
            {
                _logger.Error(message);
            }

            if (exception != null)
            {
                _logger.Error(exception);
            }
        }
    }
}
