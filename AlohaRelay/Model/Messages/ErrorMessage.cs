/*
 * Wraps an error text and a list of exceptions and renders them in two ways. As XML, the error
 * text comes first, followed by one Exception element per exception message. As plain text, only
 * the exception messages appear, one per line.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace AlohaRelay.Model.Messages
{
    public class ErrorMessage 
    {
        public string Error { get; set; }
        public IList<Exception> Exceptions { get; set; }

        public ErrorMessage(string message, IList<Exception> exceptions)
        {
            Error = message;
            Exceptions = exceptions;
        }

        public XNode ToXml()
        {
            var root = new XElement("ErrorMessage");
            root.Add(new XElement("ErrorMessage", Error));
            // Exceptions must not be null. An empty list yields only the error text element.
            foreach (var ex in Exceptions)
            {
                root.Add(new XElement("Exception", ex.Message));
            }
            
            return root;
        }

        public string ShowMessage()
        {
            var sb = new StringBuilder();
            // The Error text is left out here, so an empty exception list gives an empty string.
            foreach (var ex in Exceptions)
            {
                sb.AppendLine(ex.Message);
            }
            return sb.ToString();
        }

        public string ToXmlString()
        {
            return ToXml().ToString();
        }
    
            
        
    }
}
