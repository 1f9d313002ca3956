/*
 * Formats an instrument number for the channel command sent after "@*N".
 */
namespace ValreNor.Tools
{
    public static class Util
    {
        /// <summary>
        /// EMUX pads to two digits, MBRS to three, and others are unpadded, then CRLF is added: 5
        /// gives "05\r\n", "005\r\n" or "5\r\n"; wider numbers are not cut.
        /// </summary>
        public static string GetInstrPrefix(string instrName, int instrNb)
        {
            string result;
           
            switch (instrName)
            {
                case "EMUX":
                    result = instrNb.ToString("00");
                    break;
                case "MBRS":
                    result = instrNb.ToString("000");
                    break;
                default:
                    result = instrNb.ToString();
                    break;
            }

            return $"{result}\r\n";
            
        }
    }
}
