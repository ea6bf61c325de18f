// Stand-in for the data-collector web service: the WSDB endpoint that EZWebserviceWrapper's WSDB2 posts to. It decodes
// each request with the project's InputFilter, prints the command with its parameters, and answers the
// output parameters: @StatusOutput names the controller given on its own command line.
using System;
using System.IO;
using System.Net;
using System.Xml;
using EZCompressEncryptFilter;
using Microsoft.Web.Services2;

namespace Hosts
{
    public class DataCollector : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string key;
        private readonly string resultIp;
        private readonly string controllerId;

        public DataCollector(int port, string key, string resultIp, string controllerId)
        {
            this.key = key;
            this.resultIp = resultIp;
            this.controllerId = controllerId;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, null);
        }

        /// <summary>Raised with each command received, as printed.</summary>
        public event Action<string> Executed;

        private void OnRequest(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(ar);
                listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            using (var body = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(body);
                var request = SoapEnvelope.FromFrame(body.ToArray());
                new InputFilter(key).ProcessMessage(request);

                var answer = new SoapEnvelope();
                var result = answer.CreateElement("Result");
                var command = (XmlElement)request.Body.GetElementsByTagName("Command")[0];
                var printed = command.GetAttribute("Text");
                foreach (XmlElement parameter in command.GetElementsByTagName("Parameter"))
                {
                    var name = parameter.GetAttribute("Name");
                    printed += Environment.NewLine + "  " + name + " = " + parameter.InnerText;
                    if (parameter.GetAttribute("Direction") != "Input" && name == "@StatusOutput")
                    {
                        var output = (XmlElement)result.AppendChild(answer.CreateElement("Parameter"));
                        output.SetAttribute("Name", name);
                        output.InnerText = "<StatusOutput ResultIP=\"" + resultIp + "\" ControllerID=\"" + controllerId + "\"/>";
                    }
                }
                Console.WriteLine(printed);
                Executed?.Invoke(printed);

                answer.CreateBody().AppendChild(result);
                new OutputFilter(!string.IsNullOrEmpty(key), true, 1024, key).ProcessMessage(answer);
                var frame = answer.ToFrame();
                context.Response.OutputStream.Write(frame, 0, frame.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
