/*
 * Reads config.json from the application's base directory and deserializes it with Json.NET into a
 * Config whose conexao string is the MySQL connection string used by DB_Util.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace ConfigImendes
{
    public static class ConfigManager
    {
        public class Config
        {
            public string conexao { get; set; }
            public string url { get; set; }
            public string usuario { get; set; }
            public string senha { get; set; }
            public int gravaReducao { get; set; }
        }

        public static Config Carregar()
        {
            string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");
            // A missing file makes File.ReadAllText throw, and JSON keys absent from the file
            // leave their properties null or 0.
            return JsonConvert.DeserializeObject<Config>(File.ReadAllText(arquivo));
        }
    }
}
