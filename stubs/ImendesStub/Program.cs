// Stand-in for the iMendes web service, which can't be reached from here (see README).
// Uso: ImendesStub <porta> <login> <senha> <catalogo.json> <estado.json>
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ImendesStub
{
    internal static class Program
    {
        static string login, senha, catalogo, arquivoEstado;
        static JObject estado;

        static void Main(string[] args)
        {
            login = args[1];
            senha = args[2];
            catalogo = args[3];
            arquivoEstado = args[4];
            estado = File.Exists(arquivoEstado) ? JObject.Parse(File.ReadAllText(arquivoEstado)) : new JObject();

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine("iMendes (stand-in) ouvindo na porta " + args[0]);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    Atender(ctx);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    ctx.Response.StatusCode = 500;
                }
                ctx.Response.Close();
            }
        }

        static void Atender(HttpListenerContext ctx)
        {
            if (ctx.Request.Headers["login"] != login || ctx.Request.Headers["senha"] != senha)
            {
                ctx.Response.StatusCode = 401;
                return;
            }
            JObject corpo = JObject.Parse(new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd());
            string rota = ctx.Request.Url.AbsolutePath + " " + corpo["nomeServico"];
            JObject resposta;
            if (rota.StartsWith("/api/v2/RegrasFiscais "))
                resposta = RegrasFiscais(corpo);
            else if (rota == "/api/v1/EnviaRecebeDados ALTERADOS")
                resposta = Alterados(((string)corpo["dados"]).Split('|'));
            else if (rota == "/api/v2/EnviaRecebeDados REMOVEDEVOLVIDOS")
                resposta = RemoveDevolvidos((JObject)corpo["dados"]);
            else
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            File.WriteAllText(arquivoEstado, estado.ToString());
            byte[] saida = Encoding.UTF8.GetBytes(resposta.ToString(Formatting.None));
            ctx.Response.ContentType = "application/json";
            ctx.Response.OutputStream.Write(saida, 0, saida.Length);
        }

        static JObject RegrasFiscais(JObject corpo)
        {
            JObject cab = (JObject)corpo["cabecalho"];
            string cnpj = (string)cab["cnpj"];
            string[] ufs = corpo["uf"].Values<string>().ToArray();
            string[] enviados = corpo["produto"].Select(p => (string)p["codigo"]).ToArray();
            JArray grupos = new JArray();
            string mensagem = CnpjValido(cnpj) ? "OK" : "CNPJ inválido";
            if (mensagem == "OK")
            {
                JObject dados = Parte<JObject>(cnpj, "dados");
                foreach (JObject grupo in Catalogo())
                {
                    string[] cobertos = enviados.Where(e => Grupo(grupo, e)).ToArray();
                    if (cobertos.Length == 0)
                        continue;
                    foreach (string codigo in cobertos)
                        dados[Numero(codigo)] = grupo.ToString(Formatting.None);
                    JObject copia = (JObject)grupo.DeepClone();
                    copia["produto"] = new JArray(cobertos);
                    copia["regra"] = new JArray(grupo["regra"].Where(r => ufs.Contains((string)r["uf"])));
                    grupos.Add(copia);
                }
            }
            return new JObject
            {
                ["cabecalho"] = new JObject
                {
                    ["cnpj"] = cnpj,
                    ["crt"] = cab["crt"],
                    ["cnae"] = cab["cnae"],
                    ["codFaixa"] = cab["codFaixa"],
                    ["amb"] = cab["amb"],
                    ["dthr"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                    ["prodEnv"] = enviados.Length,
                    ["prodRet"] = grupos.Sum(g => g["produto"].Count()),
                    ["mensagem"] = mensagem
                },
                ["grupo"] = grupos
            };
        }

        static JObject Alterados(string[] dados)
        {
            string cnpj = dados[0];
            var alterados = Parte<JObject>(cnpj, "dados").Properties()
                .Where(p => (string)p.Value != Catalogo().Cast<JObject>().FirstOrDefault(g => Grupo(g, p.Name))?.ToString(Formatting.None))
                .Select(p => new JObject { ["codigo"] = p.Name })
                .Take(dados.Length > 2 ? int.Parse(dados[2]) : int.MaxValue)
                .ToList();
            return new JObject
            {
                ["cabecalho"] = new JObject
                {
                    ["CNPJ"] = cnpj,
                    ["UF"] = dados.Length > 1 ? dados[1] : "",
                    ["produtosRetornados"] = alterados.Count,
                    ["mensagem"] = CnpjValido(cnpj) ? "OK" : "CNPJ inválido"
                },
                ["produto"] = new JArray(alterados)
            };
        }

        static JObject RemoveDevolvidos(JObject dados)
        {
            JArray ids = new JArray(dados["produtos"].Select(p => p["id"]));
            Parte<JArray>((string)dados["cnpj"], "removidos").Merge(ids);
            return new JObject
            {
                ["ret"] = new JObject { ["sucesso"] = true, ["mensagem"] = $"{ids.Count} produto(s) removido(s)" }
            };
        }

        static JArray Catalogo()
        {
            return (JArray)JObject.Parse(File.ReadAllText(catalogo))["grupo"];
        }

        static bool Grupo(JToken grupo, string codigo)
        {
            return grupo["produto"].Any(p => Numero((string)p) == Numero(codigo));
        }

        static string Numero(string codigo)
        {
            return decimal.TryParse(codigo, out decimal n) ? n.ToString() : codigo;
        }

        static T Parte<T>(string cnpj, string parte) where T : JContainer, new()
        {
            JObject empresa = (JObject)(estado[cnpj] ?? (estado[cnpj] = new JObject()));
            return (T)(empresa[parte] ?? (empresa[parte] = new T()));
        }

        static bool CnpjValido(string cnpj)
        {
            return cnpj != null && cnpj.Length == 14 && cnpj.All(char.IsDigit);
        }
    }
}
