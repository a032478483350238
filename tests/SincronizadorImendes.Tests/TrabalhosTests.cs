/*
 * These are end-to-end tests, one per job. They start the program through Program.Main by
 * reflection or drive the form's buttons through Base.Clicar. They then assert on the JSON files,
 * on the server's estado.json, on database rows and on the form's log and grid. In the sample
 * data, product 4 (barcode 7890000001236) is not in the catalog, so it ends at status 1 and
 * appears in the grid.
 */
using SincronizadorImendes.DTO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SincronizadorImendes.Tests
{
    // Um teste por trabalho do programa, pelo Program.Main e pelos botões da tela principal.
    public class TrabalhosTests : Base
    {
        [Fact]
        public void Inicio_carrega_config_cria_indice_mostra_versao_e_recusa_segunda_copia()
        {
            // With config null, Main must load config.json itself; the test then checks the URL it
            // read.
            Program.config = null;
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Main runs on its own thread, which ends only after its form is closed, so the test
            // polls with Esperar and reaches that thread's forms through Invoke.
            Thread primeira = new Thread(() => main.Invoke(null, null));
            primeira.Start();
            // Waits until Main has set Program.telap, the form's handle exists and at least two
            // log lines are shown.
            Esperar(() => (tela = Program.telap) != null && tela.IsHandleCreated && Log().Length >= 2);

            Assert.Equal("http://127.0.0.1:8085/api/v2", Program.config.url);
            Assert.Equal("Sincronizador iMendes " + AppVersion.Version, tela.Text);
            Assert.Equal("codigo", Valor<string>("SELECT index_name FROM information_schema.statistics WHERE table_schema = 'imendes' AND table_name = 'tslimendes' AND column_name = 'codigo'"));

            // A second Main started while the first is running is expected to show a message box
            // and return without replacing Program.telap.
            Thread segunda = new Thread(() => main.Invoke(null, null));
            segunda.Start();
            Form caixa = null;
            Esperar(() => (caixa = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is Form1))) != null);
            // Reads the box text from the private msgbox_text field of the box's runtime type,
            // because the test thread has no other way to read it.
            string texto = (string)caixa.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(caixa);
            // Close runs on the thread that owns the box; the second thread must then finish
            // within 10 seconds.
            caixa.Invoke(new Action(caixa.Close));
            Assert.True(segunda.Join(10000));
            Assert.Equal("Há um processo em execução. Feche-o e tente novamente.", texto);
            Assert.Same(tela, Program.telap);

            tela.Invoke(new Action(tela.Close));
            Assert.True(primeira.Join(10000));
            // Cleared so that Base.Dispose does not dispose the form that was just closed.
            tela = null;
        }

        [Fact]
        public void Sincronizar_pede_os_produtos_novos_e_grava_as_regras()
        {
            // Product 1 is pre-inserted at status 0 with codIMendes 41. It is expected to be sent
            // first and to keep 41, while products 2 and 3 get 0.
            Sql("INSERT INTO tslimendes (codprod, codigo, status, codIMendes, refeicao, tipoCodigo) VALUES (1, '7891000100103', 0, 41, 'N', 0)");
            AbrirTela();
            Clicar("btnSincronizar");

            var envio = Json("envio.json");
            Assert.Equal(new[] { "7891000100103", "7894900011517", "7891910000197", "7890000001236" }, envio["produto"].Select(p => (string)p["codigo"]));
            Assert.Equal("12345678000195", (string)envio["cabecalho"]["cnpj"]);
            Assert.Equal("OK", (string)Json("retorno.json")["cabecalho"]["mensagem"]);
            // The catalog products get codigogp 1001 to 1003; product 4 gets none.
            Assert.Equal("1:1001 2:1002 3:1003 4:", Coluna("codprod, IFNULL(codigogp, '')", "tslimendes"));
            Assert.Equal("22021000 03.007.00 70 04", Valor<string>("SELECT CONCAT_WS(' ', ncm, cest, cstEntPis, cstSaiPis) FROM tslimendes WHERE codprod = 2"));
            Assert.Equal("1:SP:501 2:SP:601 3:SP:701", Coluna("codprod, uf, codregra", "tslimendes_uf"));
            Assert.Equal("1:41:N 2:0:N 3:0:N", Coluna("codprod, codIMendes, tipo", "tslimendes", "codprod < 4"));
            Assert.Equal(1, Valor<int>("SELECT status FROM tslimendes WHERE codprod = 4"));
        }

        [Fact]
        public void Sincronizar_pede_de_novo_os_produtos_alterados()
        {
            AbrirTela();
            Clicar("btnSincronizar");
            // After the first sync, the rule of catalog group 1 changes, so the copy the server
            // stored in estado.json no longer matches and ALTERADOS reports product 2. The second
            // click must resend only that barcode, carry cst 040 into tslimendes_uf and tslc003,
            // and end at status 3.
            EditarCatalogo(g => g[1]["regra"][0]["cst"] = "040");
            Clicar("btnSincronizar");

            Assert.Contains(Log(), l => l.EndsWith("Carregando Alteração Produto: 7894900011517"));
            Assert.Equal(new[] { "7894900011517" }, Json("envio.json")["produto"].Select(p => (string)p["codigo"]));
            Assert.Equal("040", Valor<string>("SELECT cst FROM tslimendes_uf WHERE codprod = 2"));
            Assert.Equal("040", Valor<string>("SELECT t.CODIGO FROM tslc003 p INNER JOIN tslc036 t ON t.seq = p.cst WHERE p.CODIGO = 2"));
            Assert.Equal(3, Valor<int>("SELECT status FROM tslimendes WHERE codprod = 2"));
        }

        [Fact]
        public void Sincronizar_aplica_as_regras_aos_produtos()
        {
            EditarCatalogo(g => g[1]["cest"] = null);
            AbrirTela();
            Clicar("btnSincronizar");

            Assert.Equal("01 50 1.6500 01 50 7.6000 1702000 04029900 1 18.0000 0.0000 000 5102",
                Valor<string>(@"SELECT CONCAT_WS(' ', p.tppis, p.tppise, p.alipis, p.tpcofinss, p.tpcofinse, p.alicofins, p.cest, p.ncm, p.imendes,
                    p.aliicms, p.reducao, c.CODIGO, f.CFOP) FROM tslc003 p INNER JOIN tslc036 c ON c.seq = p.cst INNER JOIN tslc006 f ON f.seq = p.cfop WHERE p.CODIGO = 1"));
            // The trailing space means product 2's cest is an empty string rather than NULL,
            // because CONCAT_WS skips NULL values.
            Assert.Equal("0.0000 100.0000 060 5405 ", Valor<string>(@"SELECT CONCAT_WS(' ', p.aliicms, p.reducao, c.CODIGO, f.CFOP, p.cest)
                FROM tslc003 p INNER JOIN tslc036 c ON c.seq = p.cst INNER JOIN tslc006 f ON f.seq = p.cfop WHERE p.CODIGO = 2"));
            Assert.Equal("18.0000 61.1100 SP820001 18.0000", Valor<string>(@"SELECT CONCAT_WS(' ', p.aliicms, p.reducao, p.cbenef, a.ALIQ)
                FROM tslc003 p INNER JOIN tslc003_ali a ON a.SEQ003ALI = p.seq003ali WHERE p.CODIGO = 3"));
            Assert.Equal("200003 0.9000 100.0000 0.1000 100.0000 200", Valor<string>(@"SELECT CONCAT_WS(' ', g.CCLASSTRIB, g.ALI_CBS, g.REDALI_CBS, g.IBS_UF, g.REDALI_IBS, g.CST_CBS)
                FROM tslc003 p INNER JOIN gpfiscal g ON g.IDFISCAL = p.IDFISCAL WHERE p.CODIGO = 3"));
            Assert.Equal("17019900 701 61.1100 18.0000", Valor<string>(@"SELECT CONCAT_WS(' ', n.DESCRICAO, n.regraim, b.RED, b.ICMS)
                FROM tslc003 p INNER JOIN tslc037 n ON n.seq = p.cfnc INNER JOIN tslc037b b ON b.SEQ037 = n.seq AND b.UF = 'SP' WHERE p.CODIGO = 3"));
            Assert.Equal(27, Valor<int>("SELECT COUNT(*) FROM tslc037b WHERE SEQ037 = (SELECT cfnc FROM tslc003 WHERE CODIGO = 3)"));
            // Products 1 to 3 end at status 3; product 4 stays at 1.
            Assert.Equal("1:3 2:3 3:3 4:1", Coluna("codprod, status", "tslimendes"));
        }

        [Fact]
        public void Requisitar_todos_pede_de_novo_todos_os_produtos()
        {
            AbrirTela();
            Clicar("btnSincronizar");
            Sql("INSERT INTO tslc003 (CODIGO, CODBAR, DESCPRO) VALUES (6, '7895550007776', 'NOVO')");
            Sql("UPDATE tslc003 SET aliicms = NULL");
            Clicar("btnRequisitarTodos");

            Assert.Equal(5, Json("envio.json")["produto"].Count());
            Assert.Equal("1:3 2:3 3:3 4:1 6:1", Coluna("codprod, status", "tslimendes"));
            Assert.Equal(3, Valor<int>("SELECT COUNT(*) FROM tslc003 WHERE aliicms IS NOT NULL"));
        }

        [Fact]
        public void Devolvidos_aparecem_na_grade()
        {
            AbrirTela();
            Clicar("btnSincronizar");

            // The DataSource is expected to be a List<Devolvidos_DTO> holding only product 4, with
            // an empty Motivo.
            var devolvido = Assert.Single((List<Devolvidos_DTO>)Controle<DataGridView>("dgvDevolvidos").DataSource);
            Assert.Equal("4 7890000001236 PRODUTO SEM CADASTRO NO IMENDES ", $"{devolvido.Codigo} {devolvido.CodBarras} {devolvido.Descricao} {devolvido.Motivo}");
        }

        [Fact]
        public void Remover_devolvidos_envia_os_que_tem_mensagem_e_codigo_imendes()
        {
            Sql("INSERT INTO tslc003 (CODIGO, CODBAR, DESCPRO) VALUES (6, '7895550007776', 'NOVO'), (7, '7890000001243', 'OUTRO')");
            // Of the four rows, product 6 has an empty msg, product 7 has codIMendes 0 and product
            // 1 has status 3. Only 41 must reach the server, which appends the ids under the
            // CNPJ's removidos in estado.json.
            Sql("INSERT INTO tslimendes (codprod, codigo, status, codIMendes, msg) VALUES (4, '7890000001236', 1, 41, 'Sem cadastro'), "
                + "(6, '7895550007776', 1, 42, ''), (7, '7890000001243', 1, 0, 'Sem cadastro'), (1, '7891000100103', 3, 43, 'OK')");
            AbrirTela();
            Clicar("btnRemoverDevolvidos");

            Assert.Equal(new[] { 41 }, Json("estado.json")["12345678000195"]["removidos"].Select(i => (int)i));
            Assert.Contains(Log(), l => l.EndsWith("Removendo Devolvidos"));
        }

        [Fact]
        public void Log_mostra_cada_passo_na_tela_e_grava_erro_da_atualizacao_em_arquivo()
        {
            AbrirTela();
            Clicar("btnSincronizar");
            string[] log = Log();
            Assert.Contains(log, l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d - Buscando Impostos - Produtos Selecionados: 4 - Requisitando$"));
            Assert.Contains(log, l => l.EndsWith("Atualização concluida"));

            // Puts product 1 at status 2 and drops tslc037b, so the update step fails. The error
            // is expected in the on-screen log and in log.txt, together with "ERRO: " and the
            // method name.
            Sql("UPDATE tslimendes SET status = 2 WHERE codprod = 1");
            Sql("DROP TABLE tslc037b");
            Clicar("btnSincronizar");
            Assert.Contains(Log(), l => l.Contains("Erro ao atualizar produtos: "));
            string arquivo = File.ReadAllText("log.txt");
            Assert.Contains("ERRO: ", arquivo);
            Assert.Contains("TSLIMENDES_DAL.atualiza_tslc003", arquivo);
        }
    }
}
