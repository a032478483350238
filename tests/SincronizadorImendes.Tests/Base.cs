/*
 * Every test class derives from Base, and xUnit builds a new instance per test, so the constructor
 * rebuilds everything each time. It empties the teste working folder, copies the sample catalog,
 * loads the config and recreates the imendes database from schema.sql and dados.sql. It then
 * starts ImendesStub under mono on the port of the config URL and blocks until the process prints
 * its ready line. The helpers drive the form, read its log, query the database and edit the
 * catalog file, which the local server rereads on every request. Parallel runs are off because the
 * tests share the database, the working directory, the static Program fields and the port.
 */
using ConfigImendes;
using Newtonsoft.Json.Linq;
using SincronizadorImendes;
using SincronizadorImendes.DAL;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SincronizadorImendes.Tests
{
    // Cada teste: banco imendes recriado do schema.sql com os dados de exemplo, catálogo de exemplo
    // e o stand-in do iMendes novo, na porta, usuário e senha do config.json distribuído.
    public abstract class Base : IDisposable
    {
        protected static readonly string pasta = AppDomain.CurrentDomain.BaseDirectory;
        protected static readonly string catalogo = Path.Combine(pasta, "teste", "catalogo.json");
        protected Form1 tela;
        Process stub;

        protected Base()
        {
            Directory.CreateDirectory(Path.Combine(pasta, "teste"));
            // The tests then read envio.json, retorno.json, estado.json and log.txt by relative
            // name from this folder.
            Directory.SetCurrentDirectory(Path.Combine(pasta, "teste"));
            // Only files are deleted, not subfolders; this clears estado.json and the outputs of
            // the previous test.
            foreach (string arquivo in Directory.GetFiles("."))
                File.Delete(arquivo);
            File.Copy(Path.Combine(pasta, "catalogo.json"), catalogo);
            Program.config = ConfigManager.Carregar();
            DB_Util.ExecuteNonQuery("DROP DATABASE imendes; CREATE DATABASE imendes; USE imendes; "
                + File.ReadAllText(Path.Combine(pasta, "schema.sql")) + File.ReadAllText(Path.Combine(pasta, "dados.sql")));
            Uri url = new Uri(Program.config.url);
            // The arguments follow the server's order: port, login, password, catalog path, state
            // file. The server compares request headers against these, so a test that later
            // changes Program.config.senha gets a 401.
            stub = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(pasta, "ImendesStub.exe")}\" {url.Port} {Program.config.usuario} {Program.config.senha} \"{catalogo}\" estado.json")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // ReadLine blocks until the listener has started, so no request is sent before it is
            // listening.
            Assert.StartsWith("iMendes (stand-in) ouvindo", stub.StandardOutput.ReadLine());
        }

        protected void AbrirTela()
        {
            Program.telap = tela = new Form1();
            tela.Show();
        }

        protected T Controle<T>(string nome) where T : Control
        {
            // Searches nested controls; Single throws if the name matches no control or more than
            // one.
            return (T)tela.Controls.Find(nome, true).Single();
        }

        protected void Clicar(string botao)
        {
            Controle<Button>(botao).PerformClick();
            // Returns once the button is enabled again, which Executar does only after the job and
            // the grid refresh. Esperar pumps messages so that the posted callback can run.
            Esperar(() => Controle<Button>(botao).Enabled);
        }

        protected static void Esperar(Func<bool> condicao)
        {
            // Polls at most 600 times with 50 ms sleeps, roughly 30 seconds, pumping messages each
            // time. On timeout it returns without failing and leaves the failure to the asserts
            // that follow; the last DoEvents flushes callbacks still queued.
            for (int i = 0; i < 600 && !condicao(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            Application.DoEvents();
        }

        protected string[] Log()
        {
            return Controle<ListBox>("lstLog").Items.Cast<string>().ToArray();
        }

        protected static T Valor<T>(string sql)
        {
            return DB_Util.ExecuteScalar<T>(sql);
        }

        protected static string Coluna(string coluna, string tabela, string onde = "1")
        {
            // Joins each row's columns with ':' and the rows with spaces; for example, rows (1,50)
            // and (2,70) give "1:50 2:70". The default onde of "1" matches every row.
            return Valor<string>($"SELECT GROUP_CONCAT(CONCAT_WS(':', {coluna}) ORDER BY 1 SEPARATOR ' ') FROM {tabela} WHERE {onde}");
        }

        protected static void Sql(string sql)
        {
            DB_Util.ExecuteNonQuery(sql);
        }

        protected static JObject Json(string arquivo)
        {
            return JObject.Parse(File.ReadAllText(arquivo));
        }

        protected static void EditarCatalogo(Action<JArray> edicao)
        {
            JObject dados = Json(catalogo);
            edicao((JArray)dados["grupo"]);
            // The server rereads this file on each request, so an edit applies to the next call
            // without a restart.
            File.WriteAllText(catalogo, dados.ToString());
        }

        public void Dispose()
        {
            tela?.Dispose();
            Program.telap = null;
            // Kills only a process that is still running, then waits for it to exit so that the
            // next test can bind the same port.
            if (!stub.HasExited)
                stub.Kill();
            stub.WaitForExit();
        }
    }
}
