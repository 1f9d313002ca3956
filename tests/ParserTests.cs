using System.IO.Ports;
using ValreNor.Classes.RalredorPort;
using ValreNor.Tools;
using Xunit;

namespace ValreNor.Tests
{
    // Options is one object for the whole process, so everything that touches it stays in this class.
    public class ParserTests
    {
        [Fact]
        public void ConfigurationLineSetsOptions()
        {
            // Options is one instance, so each parse below overwrites the settings of the previous
            // one.
            Options o = Options.Instance;

            Assert.True(SuperParser.ParseDataFromLine("ralredor:x;COM3;5;EMUX"));
            Assert.Equal(Options.ListenMode.Adressed, o.GetMode());
            Assert.Equal(5, o.GetNumInstrument());
            Assert.Equal("EMUX", o.GetInstrumentName());
            SerialPort port = o.GetPortCom();
            Assert.Equal(("COM3", 9600, 8, Parity.None, StopBits.One),
                (port.PortName, port.BaudRate, port.DataBits, port.Parity, port.StopBits));

            // "A" in place of an instrument number selects multiplexed mode and sets the number to
            // 0.
            Assert.True(SuperParser.ParseDataFromLine("ralredor:x;COM3;A;EMUX"));
            Assert.Equal(Options.ListenMode.Multiplexed, o.GetMode());
            Assert.Equal(0, o.GetNumInstrument());

            // Port settings follow the instrument: D50S gets 4800 baud, 7 data bits, even parity
            // and two stop bits.
            Assert.True(SuperParser.ParseDataFromLine("ralredor:x;COM3;1;D50S"));
            port = o.GetPortCom();
            Assert.Equal((4800, 7, Parity.Even, StopBits.Two), (port.BaudRate, port.DataBits, port.Parity, port.StopBits));

            Assert.True(SuperParser.ParseDataFromLine("ralredor:x;COM3;1;MBRS"));
            Assert.Equal(115200, o.GetPortCom().BaudRate);

            // An optional fifth field is kept as the interactive setting, as given.
            Assert.True(SuperParser.ParseDataFromLine("ralredor:x;COM4;A;MUX8;true"));
            Assert.Equal("COM4", o.ComNumber);
            Assert.Equal("MUX8", o.GetInstrumentName());
            Assert.Equal("true", o.GetInteractive());
        }

        /// <summary>
        /// In the expected keys, "{{}", "{}}" and "{+}" are SendKeys escapes for literal
        /// characters. Addressed mode wraps the value with the instrument number, while multiplexed
        /// mode types only the value and CR. A DMX-3 line without "MW" types nothing.
        /// </summary>
        [Theory]
        [InlineData("x;COM3;1;M400", "1.5,-2.25", "{{}\"t\":[ {{}\"i\":1,\"v\" : \"1.5 \"{}},{{}\"i\":2,\"v\" : \"-2.25 \"{}}]{}}\r")]
        [InlineData("x;COM3;A;M400", "1.5,-2.25", "1.5\r-2.25\r")]
        [InlineData("x;COM3;5;EMUX", "A05: CH 1.23", "{{}\"t\":[{{}\"i\":5,\"v\" : \"1.23\"{}}]{}}\r")]
        [InlineData("x;COM3;A;MUX", "A05: CH 1.23", "1.23\r")]
        [InlineData("x;COM3;1;DMX-3", "01 MW-001.23456", "{{}\"t\":[{{}\"i\":01,\"v\" : \"-001.23456\"{}}]{}}\r")]
        [InlineData("x;COM3;A;DMX-3", "01 MW+001.23456", "001.23456\r")]
        [InlineData("x;COM3;A;DMX-3", "01 XX-001.23456", "")]
        [InlineData("x;COM3;7;DMX-16", "07 CH01-0012.345", "{{}\"t\":[{{}\"i\":07,\"v\" : \"-0012.345\"{}}]{}}\r")]
        [InlineData("x;COM3;A;DMX-16", "07 CH01-0012.345", "-0012.345\r")]
        [InlineData("x;COM3;1;D50S", "+12.5 mm", "{+}12.5 mm\r")]
        [InlineData("x;COM3;1;RawData", " a^b%c(d)e~f ", "a{^}b{%}c{(}d{)}e{~}f\r")]
        public void ReadingLineBecomesKeystrokes(string configuration, string reading, string keys)
        {
            Assert.True(SuperParser.ParseDataFromLine("ralredor:" + configuration));
            Assert.Equal(keys, SuperParser.ParseFromSPLine(reading + "\r"));
        }

        [Fact]
        public void InstrumentPrefixIsPaddedByInstrument()
        {
            // The width of the instrument number depends on the instrument: two digits, three
            // digits, or no padding.
            Assert.Equal("05\r\n", Util.GetInstrPrefix("EMUX", 5));
            Assert.Equal("005\r\n", Util.GetInstrPrefix("MBRS", 5));
            Assert.Equal("5\r\n", Util.GetInstrPrefix("DMX-3", 5));
        }
    }
}
