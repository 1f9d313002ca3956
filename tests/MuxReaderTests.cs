using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Threading;
using ValreNor.Classes.COMReader;
using Xunit;

namespace ValreNor.Tests
{
    // The test plays the multiplexer on one end of a socat pseudo-terminal pair, the reader holds the other.
    public class MuxReaderTests
    {
        [Theory]
        [InlineData(typeof(MUX4))]
        [InlineData(typeof(MUX8))]
        [InlineData(typeof(MUXE))]
        public void ReaderPollsChannelByChannelAndSkipsAnUnreadableOne(Type readerType)
        {
            // A machine whose culture writes decimals with a comma; the multiplexer writes a dot.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            WithReader(readerType, (mux, reader, queries) =>
            {
                // The reader sends the next query only after handling this reply, so each Answer
                // also paces the test to the reader.
                Answer(mux, queries[0], "CH1 -1.25\r");
                // An unreadable reply must leave the channel at 0 and mark its query "skip", and
                // polling must go on to the next channel.
                Answer(mux, queries[1], "CH2 +??\r");
                Answer(mux, queries[2], "CH3 +3.5\r");
                // Waiting for the fourth query proves that the third reply was handled before the
                // values are checked. The empty reply leaves that query unanswered.
                Answer(mux, queries[3], "");

                // The dot decimals must parse the same way under the comma culture set above.
                Assert.Equal(new[] { -1.25f, 0f, 3.5f }, new[] { reader.Values[0], reader.Values[1], reader.Values[2] });
                Assert.Equal("skip", reader.ListInst[1]);
            });
        }

        [Theory]
        [InlineData(typeof(MUX4))]
        [InlineData(typeof(MUX8))]
        [InlineData(typeof(MUXE))]
        public void ReaderStopsWhenEveryChannelIsUnreadable(Type readerType)
        {
            WithReader(readerType, (mux, reader, queries) =>
            {
                foreach (string query in queries)
                    Answer(mux, query, "CH +??\r");
                // This gives the reader time to send any further query before the test checks that
                // none came.
                Thread.Sleep(500);

                Assert.All(reader.ListInst, query => Assert.Equal("skip", query));
                // Nothing is left unread, so the reader stopped polling once every channel was
                // skipped.
                Assert.Equal(0, mux.BytesToRead);
            });
        }

        // Starts the reader as ChannelVisualiser.StartMultiListening drives it, then lets the test answer its queries.
        private static void WithReader(Type readerType, Action<SerialPort, ValreNor.COMReader.COMReader, string[]> talk)
        {
            string link = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // socat creates both links asynchronously, so the loop below waits until each one
            // exists.
            using (Process socat = Process.Start("socat", $"pty,raw,echo=0,link={link}.reader pty,raw,echo=0,link={link}.mux"))
            {
                while (!File.Exists(link + ".reader") || !File.Exists(link + ".mux"))
                    Thread.Sleep(50);
                // ReadChar throws after 10 s, so a reader that never queries fails the test
                // instead of hanging it.
                using (var mux = new SerialPort(link + ".mux") { ReadTimeout = 10000 })
                {
                    mux.Open();
                    var reader = (ValreNor.COMReader.COMReader)Activator.CreateInstance(readerType, link + ".reader");
                    reader.LoadListInst();
                    reader.ResetValues();
                    // This copies the queries first, because the reader replaces a skipped
                    // channel's query with "skip".
                    string[] queries = reader.ListInst.ToArray();
                    reader.QueryValue();
                    talk(mux, reader, queries);
                    reader.sp.Close();
                }
                socat.Kill();
            }
        }

        // Reads the query that the reader sends, then replies to it.
        private static void Answer(SerialPort mux, string query, string reply)
        {
            string received = "";
            // This reads exactly the query's length, so the next query stays in the buffer.
            while (received.Length < query.Length)
                received += (char)mux.ReadChar();
            Assert.Equal(query, received);
            mux.Write(reply);
        }
    }
}
