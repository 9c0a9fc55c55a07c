using System;
using System.IO;
using System.Xml;
using AmazedSaint.Elastic.Lib;
using SendErrorReport;
using Xunit;

namespace Tests.SendErrorReport
{
    public class ReporterStateTests
    {
        // Writes the request as ErrorReporting.SendReport (ValsaLix) does and reads it as the helper does.
        private static ReporterState ReadRequest(string written)
        {
            // Console.In is restored in the finally block, so later tests read the real stdin.
            TextReader stdin = Console.In;
            // The request is followed by a \x1a character and a line break, which is how the
            // writer ends it.
            Console.SetIn(new StringReader(written + '\x1a' + Environment.NewLine));
            try
            {
                return new ReporterState();
            }
            finally
            {
                Console.SetIn(stdin);
            }
        }

        [Fact]
        public void ReadsTheRequestAsValsaLixWritesIt()
        {
            dynamic message = new ElasticObject();
            message.processID = 4242;
            message.threadID = 17;
            message.bucketID = -123456;
            message.appName = "ValsaLix";
            message.appVersion = "2.1.0.0";
            message.logFile = "/tmp/val sa/log.txt";
            // With no minidump asked for, DumpFile stays null.
            message.createMinidump = false;
            // 1035 is the Windows locale ID of fi-FI, which the last assertion checks.
            message.uiLanguageId = 1035;
            string dumpStr = (message > FormatType.Xml).ToString();

            ReporterState state = ReadRequest(dumpStr);

            Assert.Equal(17u, state.ThreadID);
            Assert.Equal(-123456, state.BucketID);
            Assert.Equal("ValsaLix", state.AppName);
            Assert.Equal("2.1.0.0", state.AppVersion);
            Assert.Equal("/tmp/val sa/log.txt", state.LogFile);
            Assert.False(state.MinidumpCreated);
            Assert.Null(state.DumpFile);
            Assert.Equal("fi-FI", state.DesiredLanguage.Name);
        }

        [Theory]
        [InlineData("<ElasticObject><processID>1</processID>", typeof(XmlException))]
        [InlineData("<ElasticObject><processID>one</processID></ElasticObject>", typeof(FormatException))]
        public void RejectsAMalformedRequest(string written, Type expected)
        {
            // The first request has no closing tag, so the XML cannot be parsed. The second has
            // "one" where a number is expected.
            Assert.Throws(expected, () => ReadRequest(written));
        }
    }
}
