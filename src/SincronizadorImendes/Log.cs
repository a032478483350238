using System;
using System.IO;

namespace SincronizadorImendes
{
    public static class Log
    {
        public static void GravarLog(string text)
        {
            string CRLF = "";
            CRLF += new string('=', 15) + "\n";
            CRLF += $"{DateTime.Now:dd/MM/yyyy HH:mm:ss} - {text}" + "\n";
            CRLF += new string('=', 15) + "\n\n";
            File.AppendAllText($"log.txt", CRLF);
        }
        public static void GravarRetorno(string json)
        {
            File.WriteAllText($"retorno.json", json);
        }

        public static void GravarEnvio(string json)
        {
            File.WriteAllText($"envio.json", json);
        }
    }
}
