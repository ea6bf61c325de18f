/*
 * Tests the SOAP output and input filters and the WSDB2 client that sends a database command to a
 * local DataCollector. The output filter encrypts the envelope, empties the body and marks the
 * header with IsZipped and IsEncrypted. The envelope is then serialized to a frame and back, and
 * the input filter restores the body. Error paths are reported through OnError events: a missing
 * key on either side, and a service address where nothing is listening.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EZCompressEncryptFilter;
using EZWebserviceWrapper;
using Hosts;
using Microsoft.Web.Services2;
using Xunit;

namespace Libraries.Tests
{
    public class SoapFilterTests
    {
        private static SoapEnvelope Envelope(string body)
        {
            var envelope = new SoapEnvelope();
            envelope.CreateBody().InnerXml = body;
            return envelope;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void OutputThenInputFilterRestoresTheEncryptedBody(bool zip)
        {
            const string body = "<Command Text=\"EXEC x\">data</Command>";
            var envelope = Envelope(body);
            new OutputFilter(true, zip, 1, "key").ProcessMessage(envelope);

            var header = (System.Xml.XmlElement)envelope.Header.FirstChild;
            // Whether or not zipping is requested, the header reports IsZipped 0 and IsEncrypted 1
            // for this body.
            Assert.Equal("0", header.GetAttribute("IsZipped"));
            Assert.Equal("1", header.GetAttribute("IsEncrypted"));
            Assert.Equal("", envelope.Body.InnerXml);

            // Going through ToFrame and FromFrame checks that the encrypted content survives
            // serialization, not only the in-memory envelope.
            var received = SoapEnvelope.FromFrame(envelope.ToFrame());
            new InputFilter("key").ProcessMessage(received);
            Assert.Equal(body, received.Body.InnerXml);
        }

        [Fact]
        public void InputFilterLeavesAnEnvelopeWithoutTheHeaderUntouched()
        {
            var envelope = Envelope("<plain/>");
            new InputFilter("key").ProcessMessage(envelope);
            // Without the filter's header the body is left alone; the expected text differs only
            // by how XML serializes the empty element.
            Assert.Equal("<plain />", envelope.Body.InnerXml);
        }

        [Fact]
        public void EncryptedDataWithAnEmptyKeyReportsTheError()
        {
            var envelope = Envelope("<secret/>");
            new OutputFilter(true, false, 1024, "key").ProcessMessage(envelope);
            var errors = new List<string>();
            // An input filter with an empty key both reports through OnError and throws.
            var input = new InputFilter(string.Empty);
            input.OnError += (message, exception) => errors.Add(message);
            Assert.ThrowsAny<Exception>(() => input.ProcessMessage(envelope));
            Assert.Contains("no encryption key is provided", errors[0]);

            // Without a key the output filter fails rather than send the body in clear.
            var clear = Envelope("<secret/>");
            Assert.ThrowsAny<Exception>(() => new OutputFilter(true, false, 1024, null).ProcessMessage(clear));
            // No attachment is left on the envelope after the failed output.
            Assert.Equal(0, clear.Context.Attachments.Count);
        }

        [Fact]
        public void WSDB2ExecuteReturnsTheOutputParameterFromTheDataCollector()
        {
            var port = ProtocolTranslatorTests.FreePort();
            using var collector = new DataCollector(port, "key", "127.0.0.1", "C7");
            string printed = null;
            collector.Executed += text => printed = text;
            // Zip and encryption are turned on in the connection string, with the same key the
            // collector was given.
            var ws = new WSDB2($"http://127.0.0.1:{port}/;zip;encrypt;minsize=1024;key=key;dbCommandTimeout=60", "EXEC [Data].[Status] @InstanceID, @StatusOutput OUTPUT", 10, 10);
            ws.Parameters.Add(new WSDBParameter("@InstanceID", "relay-1", SqlDbType.VarChar, ParameterDirection.Input, 50));
            ws.Parameters.Add(new WSDBParameter("@StatusOutput", null, SqlDbType.VarChar, ParameterDirection.Output, 2000));
            // The handler turns any reported error into a test failure that carries its message.
            ws.OnError += (message, exception) => throw new Xunit.Sdk.XunitException(message);

            ws.Execute();

            // The output parameter is filled from the collector's reply, built from the address
            // and controller id passed to its constructor.
            Assert.Equal("<StatusOutput ResultIP=\"127.0.0.1\" ControllerID=\"C7\"/>", ws.Parameters["@StatusOutput"].Value);
            Assert.Contains("@InstanceID = relay-1", printed);
        }

        [Fact]
        public void WSDB2WithNothingListeningRaisesOnError()
        {
            var ws = new WSDB2($"http://127.0.0.1:{ProtocolTranslatorTests.FreePort()}/;encrypt;key=key", "EXEC x", 5, 5);
            Exception raised = null;
            ws.OnError += (message, exception) => raised = exception;
            // Execute does not throw when nothing is listening; the failure surfaces only through
            // OnError.
            ws.Execute();
            Assert.NotNull(raised);
        }
    }
}
