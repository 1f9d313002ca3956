using System;
using System.Diagnostics;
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
        [InlineData(typeof(MUX4), -1.25f)]
        [InlineData(typeof(MUX8), 1.25f)]
        [InlineData(typeof(MUXE), 1.25f)]
        public void ReaderPollsChannelByChannelAndSkipsAnUnreadableOne(Type readerType, float firstValue)
        {
            string link = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (Process socat = Process.Start("socat", $"pty,raw,echo=0,link={link}.reader pty,raw,echo=0,link={link}.mux"))
            {
                while (!File.Exists(link + ".reader") || !File.Exists(link + ".mux"))
                    Thread.Sleep(50);
                using (var mux = new SerialPort(link + ".mux") { ReadTimeout = 10000 })
                {
                    mux.Open();
                    // As ChannelVisualiser.StartMultiListening drives it.
                    var reader = (ValreNor.COMReader.COMReader)Activator.CreateInstance(readerType, link + ".reader");
                    reader.LoadListInst();
                    reader.ResetValues();
                    string[] queries = reader.ListInst.ToArray();
                    reader.QueryValue();

                    Answer(mux, queries[0], "CH1 -1.25\r");
                    Answer(mux, queries[1], "CH2 +??\r");
                    Answer(mux, queries[2], "CH3 +3.5\r");
                    Answer(mux, queries[3], "");

                    Assert.Equal(new[] { firstValue, 0f, 3.5f }, new[] { reader.Values[0], reader.Values[1], reader.Values[2] });
                    Assert.Equal("skip", reader.ListInst[1]);
                    reader.sp.Close();
                }
                socat.Kill();
            }
        }

        // Reads the query that the reader sends, then replies to it.
        private static void Answer(SerialPort mux, string query, string reply)
        {
            string received = "";
            while (received.Length < query.Length)
                received += (char)mux.ReadChar();
            Assert.Equal(query, received);
            mux.Write(reply);
        }
    }
}
