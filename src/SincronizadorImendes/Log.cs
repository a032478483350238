/*
 * Writes to files in the process working directory. GravarLog appends a timestamped entry framed
 * by lines of fifteen equals signs, while GravarRetorno and GravarEnvio overwrite their file on
 * each call, keeping only the latest JSON.
 */
using System;
using System.IO;

namespace SincronizadorImendes
{
    public static class Log
    {
        public static void GravarLog(string text)
        {
            string registro = "";
            registro += new string('=', 15) + "\n";
            registro += $"{DateTime.Now:dd/MM/yyyy HH:mm:ss} - {text}" + "\n";
            registro += new string('=', 15) + "\n\n";
            File.AppendAllText("log.txt", registro);
        }
        public static void GravarRetorno(string json)
        {
            File.WriteAllText("retorno.json", json);
        }

        public static void GravarEnvio(string json)
        {
            File.WriteAllText("envio.json", json);
        }
    }
}
