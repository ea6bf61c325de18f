// Stand-in for the WSE 2.0 SOAP host (Microsoft.Web.Services2): the envelope the filters work on,
// its context with attachments, the filter base classes, and the framing that carries an envelope
// with its attachments over HTTP between EZWebserviceWrapper and the data-collector stand-in.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Microsoft.Web.Services2
{
    public class SoapEnvelope : XmlDocument
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        public SoapEnvelope()
        {
            AppendChild(CreateElement("soap", "Envelope", Soap));
        }

        public SoapContext Context { get; } = new SoapContext();

        public XmlElement Header => DocumentElement[nameof(Header), Soap];

        public XmlElement Body => DocumentElement[nameof(Body), Soap];

        /// <summary>Returns the body, creating it when the envelope has none.</summary>
        public XmlElement CreateBody()
        {
            return Body ?? (XmlElement)DocumentElement.AppendChild(CreateElement("soap", "Body", Soap));
        }

        /// <summary>Returns the header, creating it in front of the body when the envelope has none.</summary>
        public XmlElement CreateHeader()
        {
            return Header ?? (XmlElement)DocumentElement.PrependChild(CreateElement("soap", "Header", Soap));
        }

        /// <summary>Makes the given element the content of the body; the body itself stays as it is.</summary>
        public void SetBodyObject(object body)
        {
            if (body != Body)
            {
                CreateBody().InnerXml = ((XmlNode)body).OuterXml;
            }
        }

        /// <summary>Frames the envelope and its attachments for the wire.</summary>
        public byte[] ToFrame()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(OuterXml);
            writer.Write(Context.Attachments.Count);
            foreach (var attachment in Context.Attachments)
            {
                var data = ((MemoryStream)attachment.Stream).ToArray();
                writer.Write(attachment.ContentType);
                writer.Write(data.Length);
                writer.Write(data);
            }
            return stream.ToArray();
        }

        /// <summary>Reads an envelope and its attachments from a frame written by <see cref="ToFrame"/>.</summary>
        public static SoapEnvelope FromFrame(byte[] frame)
        {
            var reader = new BinaryReader(new MemoryStream(frame));
            var envelope = new SoapEnvelope();
            envelope.LoadXml(reader.ReadString());
            for (var count = reader.ReadInt32(); count > 0; count--)
            {
                var contentType = reader.ReadString();
                envelope.Context.Attachments.Add(new Attachments.Attachment(contentType, new MemoryStream(reader.ReadBytes(reader.ReadInt32()))));
            }
            return envelope;
        }
    }

    public class SoapContext
    {
        public List<Attachments.Attachment> Attachments { get; } = new List<Attachments.Attachment>();
    }

    public abstract class SoapInputFilter
    {
        public abstract void ProcessMessage(SoapEnvelope envelope);
    }

    public abstract class SoapOutputFilter
    {
        public abstract void ProcessMessage(SoapEnvelope envelope);
    }
}

namespace Microsoft.Web.Services2.Attachments
{
    public class Attachment
    {
        public Attachment(string contentType, Stream stream)
        {
            ContentType = contentType;
            Stream = stream;
        }

        public string ContentType { get; }

        public Stream Stream { get; }
    }
}
