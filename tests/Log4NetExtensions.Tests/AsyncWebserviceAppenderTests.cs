/*
 * Configures AsyncWebserviceAppender in a log4net repository through Log4NetHost and checks what
 * reaches a local DataCollector. Events are rendered by the configured layout and sent
 * asynchronously, so tests poll with SpinWait until the collector reports an executed command.
 * Errors go to the appender's ErrorHandler, replaced here by RecordingErrorHandler so tests can
 * assert on the messages. The error cases are an event the layout cannot render and a queue that
 * grows past maxQueueCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Hosts;
using log4net.Core;
using PrisaZa.Log4NetExtenstions.Appender;
using Xunit;

namespace Log4NetExtensions.Tests
{
    public class AsyncWebserviceAppenderTests
    {
        /// <summary>
        /// Keeps only the message text of each error call, in arrival order, whichever overload is
        /// used.
        /// </summary>
        private sealed class RecordingErrorHandler : IErrorHandler
        {
            public readonly List<string> Errors = new List<string>();
            public void Error(string message, Exception e, ErrorCode errorCode) => Errors.Add(message);
            public void Error(string message, Exception e) => Errors.Add(message);
            public void Error(string message) => Errors.Add(message);
        }

        private const string PatternLayout = "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%level %message\" /></layout>";

        private static string Appender(int port, int maxQueueCount, string layout = PatternLayout) =>
            "<appender name=\"test\" type=\"PrisaZa.Log4NetExtenstions.Appender.AsyncWebserviceAppender, PrisaZa.Log4NetExtenstions\">" +
            "<serviceConnectionString value=\"http://127.0.0.1:" + port + "/;zip;encrypt;minsize=1024;key=appender-log-key\" />" +
            "<commandText value=\"[Log].[Write] @LogMessage\" /><maxQueueCount value=\"" + maxQueueCount + "\" />" +
            layout + "</appender>";

        [Fact]
        public void TheRenderedMessageReachesTheDataCollectorAsLogMessage()
        {
            var port = Log4NetHost.FreePort();
            var executed = new List<string>();
            // The collector is disposed before the final assert, which checks only what was
            // captured while it was running.
            using (var collector = new DataCollector(port, "appender-log-key", "127.0.0.1", "C1"))
            {
                collector.Executed += text => { lock (executed) executed.Add(text); };
                Log4NetHost.Configure(Appender(port, 250), out var log);
                log.Error("disk full");
                Assert.True(SpinWait.SpinUntil(() => { lock (executed) return executed.Count > 0; }, 10000));
            }
            // The pattern %level %message renders the event as "ERROR disk full", which appears
            // bound to @LogMessage in the executed text.
            Assert.Equal("EXEC [Log].[Write] @LogMessage" + Environment.NewLine + "  @LogMessage = ERROR disk full", executed.Single());
        }

        [Fact]
        public void AnEventTheLayoutCannotRenderGoesToTheErrorHandlerAndTheNextIsSent()
        {
            var port = Log4NetHost.FreePort();
            var executed = new List<string>();
            var handler = new RecordingErrorHandler();
            using (var collector = new DataCollector(port, "appender-log-key", "127.0.0.1", "C1"))
            {
                collector.Executed += text => { lock (executed) executed.Add(text); };
                var repository = Log4NetHost.Configure(Appender(port, 250,
                    "<layout type=\"PrisaZa.Log4NetExtenstions.Layout.XmlAlertLayout, PrisaZa.Log4NetExtenstions\" />"), out var log);
                // Replacing ErrorHandler after configuration routes the render failure to the
                // recording handler.
                repository.GetAppenders().OfType<AsyncWebserviceAppender>().Single().ErrorHandler = handler;
                // The plain-text message cannot be rendered by XmlAlertLayout and yields one
                // error, while the XML event after it is still sent.
                log.Error("disk full");
                log.Error("<event><alert source=\"disk\" /></event>");
                Assert.True(SpinWait.SpinUntil(() => { lock (executed) return executed.Count > 0; }, 10000));
            }
            Assert.Equal(new[] { "Unable to render message." }, handler.Errors);
            Assert.Contains("source=\"disk\"", executed.Single());
        }

        [Fact]
        public void AQueuePastMaxQueueCountIsDroppedWithAnError()
        {
            // No collector listens on this port and the queue limit is 2, so the third event goes
            // past the limit and the queue is dropped with an error.
            var repository = Log4NetHost.Configure(Appender(Log4NetHost.FreePort(), 2), out var log);
            var appender = repository.GetAppenders().OfType<AsyncWebserviceAppender>().Single();
            var handler = new RecordingErrorHandler();
            appender.ErrorHandler = handler;
            log.Error("one");
            log.Error("two");
            log.Error("three");

            Assert.Contains("Too many log events (2) buffered in test", handler.Errors);
            appender.Dispose();
            // A flush that comes after the queue is gone does nothing.
            appender.Flush();
        }
    }
}
