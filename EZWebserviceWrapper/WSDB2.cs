/*
 * Runs one database command remotely. The constructor parses the connection string and callers add
 * to Parameters. Execute builds a SOAP envelope with a Command element holding one Parameter child
 * per parameter, runs it through OutputFilter and posts the frame over HTTP. It then runs the
 * answer through InputFilter and copies the returned values back by name. Execute catches its own
 * exceptions, so failures reach callers only through OnError.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;
using EZCompressEncryptFilter;
using Microsoft.Web.Services2;

namespace EZWebserviceWrapper
{
    /// <summary>
    /// Runs a command with parameters on the data collector's web service. The command travels in a SOAP
    /// envelope through the compress/encrypt filters; output parameter values come back the same way.
    /// </summary>
    public class WSDB2
    {
        private readonly string url;
        private readonly string commandText;
        private readonly int wsTimeout;
        private readonly int dbConnectionTimeout;
        private readonly bool zip;
        private readonly bool encrypt;
        /// <summary>
        /// Defaults kept when the connection string has no minsize, key or dbCommandTimeout option.
        /// </summary>
        private readonly int minSize = 1024;
        private readonly string key = string.Empty;
        private readonly int dbCommandTimeout = 30;

        /// <param name="serviceConnectionString">"url;zip;encrypt;minsize=1024;key=...;dbCommandTimeout=60"</param>
        /// <param name="wsTimeout">web service timeout in seconds</param>
        /// <param name="dbConnectionTimeout">database connection timeout in seconds</param>
        public WSDB2(string serviceConnectionString, string commandText, int wsTimeout, int dbConnectionTimeout)
        {
            var options = serviceConnectionString.Split(';');
            // The first segment is always the URL; a string without ';' is all URL.
            url = options[0];
            foreach (var option in options)
            {
                // A limit of 2 keeps any '=' inside the value, such as a key value ending in '='.
                var pair = option.Split(new[] { '=' }, 2);
                // Keys are trimmed and lower-cased, so "Zip" works; unknown keys are ignored, and
                // a repeated key keeps its last value.
                switch (pair[0].Trim().ToLowerInvariant())
                {
                    case "zip": zip = true; break;
                    case "encrypt": encrypt = true; break;
                    // int.Parse throws on a non-numeric value, and "minsize" with no '=' fails on
                    // pair[1] with an IndexOutOfRangeException, so the object is not built.
                    case "minsize": minSize = int.Parse(pair[1]); break;
                    case "key": key = pair[1]; break;
                    case "dbcommandtimeout": dbCommandTimeout = int.Parse(pair[1]); break;
                }
            }
            this.commandText = commandText;
            this.wsTimeout = wsTimeout;
            this.dbConnectionTimeout = dbConnectionTimeout;
        }

        public WSDBParameterCollection Parameters { get; private set; } = new WSDBParameterCollection();

        public event LogError OnError;

        public event LogInfo OnWarning;

        public event LogInfo OnInfo;

        /// <summary>Starts a new, empty parameter set.</summary>
        public void InitializeWSDataSet()
        {
            Parameters = new WSDBParameterCollection();
        }

        /// <summary>
        /// Sends the command and sets each output parameter's value from the answer; failures are raised
        /// through <see cref="OnError"/>.
        /// </summary>
        public void Execute()
        {
            try
            {
                var request = new SoapEnvelope();
                var command = request.CreateElement("Command");
                command.SetAttribute("Text", commandText);
                // Numbers are written in the invariant culture, so the text is the same on every
                // machine.
                command.SetAttribute("CommandTimeout", dbCommandTimeout.ToString(CultureInfo.InvariantCulture));
                command.SetAttribute("ConnectionTimeout", dbConnectionTimeout.ToString(CultureInfo.InvariantCulture));
                foreach (var parameter in Parameters)
                {
                    var element = request.CreateElement("Parameter");
                    element.SetAttribute("Name", parameter.Name);
                    element.SetAttribute("Type", parameter.Type.ToString());
                    element.SetAttribute("Direction", parameter.Direction.ToString());
                    element.SetAttribute("Size", parameter.Size.ToString(CultureInfo.InvariantCulture));
                    // A null Value leaves the element empty; other values become invariant text,
                    // so 1.5 is sent as "1.5" even under a comma-decimal culture.
                    if (parameter.Value != null)
                    {
                        element.InnerText = Convert.ToString(parameter.Value, CultureInfo.InvariantCulture);
                    }
                    command.AppendChild(element);
                }
                request.CreateBody().AppendChild(command);
                OnInfo?.Invoke("Executing " + commandText + " on " + url);

                var output = new OutputFilter(encrypt, zip, minSize, key);
                // The filters are made for each call and wired to this object's handlers, so their
                // messages come out through OnError and OnInfo.
                output.OnError += RaiseError;
                output.OnInfo += RaiseInfo;
                output.ProcessMessage(request);

                var answer = SoapEnvelope.FromFrame(Post(request.ToFrame()));
                var input = new InputFilter(key);
                input.OnError += RaiseError;
                input.OnInfo += RaiseInfo;
                input.ProcessMessage(answer);

                foreach (XmlElement element in answer.Body.GetElementsByTagName("Parameter"))
                {
                    var name = element.GetAttribute("Name");
                    // Names the caller never added raise a warning and are skipped; parameters
                    // missing from the answer keep their previous values.
                    if (!Parameters.Contains(name))
                    {
                        OnWarning?.Invoke("The answer holds the unknown parameter " + name);
                        continue;
                    }
                    // Value is set to the element's text, a string, whatever the parameter's Type.
                    Parameters[name].Value = element.InnerText;
                }
            }
            catch (Exception ex)
            {
                // Values already copied before a failure stay set; the rest keep their old ones.
                RaiseError("Executing " + commandText + " on " + url + " failed: " + ex.Message, ex);
            }
        }

        private byte[] Post(byte[] frame)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/octet-stream";
            // wsTimeout is in seconds: 30 gives 30000 ms, which covers both the request stream and
            // the response.
            request.Timeout = wsTimeout * 1000;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(frame, 0, frame.Length);
            }
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
            using (var answer = new MemoryStream())
            {
                // The whole response body is buffered in memory before it is parsed.
                stream.CopyTo(answer);
                return answer.ToArray();
            }
        }

        private void RaiseError(string message, Exception exception) => OnError?.Invoke(message, exception);

        private void RaiseInfo(string message) => OnInfo?.Invoke(message);
    }
}
