/*
 * Sends the first command-line argument, if present and non-empty, as one text line to a local
 * named pipe server; errors in the try block, including no server answering within five seconds,
 * are swallowed.
 */
using System;
using System.IO;
using System.IO.Pipes;

namespace RalredorLinker
{
    class Program
    {
        static void Main(string[] args)
        {
            var pipe = new NamedPipeClientStream("RalredorPipe");
            using (StreamWriter sw = new StreamWriter(pipe))
            {
                try
                {
                    // Connect throws on timeout, which jumps to the empty catch, so nothing is
                    // written.
                    pipe.Connect(5000); // 5-second timeout
                    if (args.Length > 0)
                    {
                        var msg = args[0];
                        if (!String.IsNullOrEmpty(msg))
                        {
                            sw.WriteLine(msg);
                            // Flush sends the buffered line before the writer closes.
                            sw.Flush();
                        }
                    }
                    sw.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    pipe.Close();
                }
            }
        }
    }
}
