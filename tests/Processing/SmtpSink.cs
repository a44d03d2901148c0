using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Tests.Processing
{
    /// <summary>
    /// A one-connection SMTP server on 127.0.0.1 for the mail tests: offers AUTH CRAM-MD5 (no TLS),
    /// checks the password and records the envelope and the message.
    /// </summary>
    internal sealed class SmtpSink : IDisposable
    {
        private readonly TcpListener iListener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string iPassword;
        private readonly Task iServer;

        public string AuthenticatedUser;
        public string MailFrom;
        public readonly List<string> Recipients = new List<string>();
        public string Data;

        public SmtpSink(string password)
        {
            iPassword = password;
            iListener.Start();
            iServer = Task.Run(() => Serve());
        }

        public int Port => ((IPEndPoint)iListener.LocalEndpoint).Port;

        private void Serve()
        {
            using (var client = iListener.AcceptTcpClient())
            using (var stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                writer.WriteLine("220 localhost ready");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string command = line.ToUpperInvariant();
                    if (command.StartsWith("EHLO"))
                    {
                        writer.WriteLine("250-localhost");
                        writer.WriteLine("250 AUTH CRAM-MD5");
                    }
                    else if (command.StartsWith("AUTH CRAM-MD5"))
                    {
                        string challenge = "<1896.697170952@localhost>";
                        writer.WriteLine("334 " + Convert.ToBase64String(Encoding.ASCII.GetBytes(challenge)));
                        string[] answer = Encoding.ASCII.GetString(Convert.FromBase64String(reader.ReadLine())).Split(' ');
                        string expected;
                        using (var hmac = new HMACMD5(Encoding.ASCII.GetBytes(iPassword)))
                        {
                            expected = BitConverter.ToString(hmac.ComputeHash(Encoding.ASCII.GetBytes(challenge))).Replace("-", "").ToLowerInvariant();
                        }
                        if (answer.Length == 2 && answer[1] == expected)
                        {
                            AuthenticatedUser = answer[0];
                            writer.WriteLine("235 2.7.0 Authentication successful");
                        }
                        else
                        {
                            writer.WriteLine("535 5.7.8 Authentication failed");
                            break;
                        }
                    }
                    else if (command.StartsWith("MAIL FROM:"))
                    {
                        MailFrom = line.Substring(10).Trim();
                        writer.WriteLine("250 OK");
                    }
                    else if (command.StartsWith("RCPT TO:"))
                    {
                        Recipients.Add(line.Substring(8).Trim());
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "DATA")
                    {
                        writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            data.Append(line).Append("\r\n");
                        }
                        Data = data.ToString();
                        writer.WriteLine("250 OK");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 OK");
                    }
                }
            }
        }

        public void Dispose()
        {
            iListener.Stop();
            try
            {
                iServer.Wait(5000);
            }
            catch (AggregateException)
            {
            }
        }
    }
}
