/*
 * These tests check single conversion rules and error paths by calling the DAL methods directly on
 * the test thread. The exception clicks Sincronizar so that it can read the on-screen log. Each
 * test changes the company row in tsc008a, the tslimendes statuses or the catalog, then asserts on
 * envio.json, on tslimendes or on tslc003 in Coluna's "a:b c:d" format.
 */
using Newtonsoft.Json.Linq;
using SincronizadorImendes.DAL;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace SincronizadorImendes.Tests
{
    // As regras e os caminhos de erro em que os trabalhos se apoiam.
    public class RegrasTests : Base
    {
        /// <summary>
        /// Runs only the first two steps of Form1.Sincronizar, without alterados, the second
        /// request or atualiza_tslc003.
        /// </summary>
        static void Requisitar()
        {
            TSLIMENDES_DAL.inserir_produtos();
            FUNC_DAL.imposto_produtos_imendes(0);
        }

        [Fact]
        public void Cst_pis_cofins_convertido_para_crt_1_e_4()
        {
            Sql("UPDATE tsc008a SET CRT = '1'");
            Requisitar();
            // With CRT 1, the expected entry/exit PIS codes from the sample catalog are 50/49,
            // 70/04 and 73/06 for products 1 to 3.
            Assert.Equal("1:50:49 2:70:04 3:73:06", Coluna("codprod, cstEntPis, cstSaiPis", "tslimendes", "status = 2"));

            Sql("UPDATE tsc008a SET CRT = '4'");
            // Resetting every status to 0 makes the products go out again; with CRT 4 and nri
            // cleared in group 2, only product 3's exit code is expected to change, from 06 to 49.
            Sql("UPDATE tslimendes SET status = 0");
            EditarCatalogo(g => g[2]["piscofins"]["nri"] = "");
            FUNC_DAL.imposto_produtos_imendes(0);
            Assert.Equal("1:50:49 2:70:04 3:73:49", Coluna("codprod, cstEntPis, cstSaiPis", "tslimendes", "status = 2"));
        }

        [Fact]
        public void Tipo_codigo_de_ean13_valido_e_invalido()
        {
            // Two extra products are added and the catalog is made to cover product 7. Both are
            // expected to get tipoCodigo 1, against 0 for the sample products. Product 6 stays at
            // status 1 beside product 4, while product 7 leaves status 1. The request carries the
            // six products in the order 0,0,0,0,1,1.
            Sql("INSERT INTO tslc003 (CODIGO, CODBAR, DESCPRO) VALUES (6, '7890000001237', 'EAN INVALIDO'), (7, '7890000001238', 'EAN INVALIDO NO IMENDES')");
            EditarCatalogo(g => ((JArray)g[0]["produto"]).Add("7890000001238"));
            Requisitar();
            Assert.Equal("4:0 6:1", Coluna("codprod, tipoCodigo", "tslimendes", "status = 1"));
            Assert.Equal("1:0 7:1", Coluna("codprod, tipoCodigo", "tslimendes", "codprod IN (1, 7)"));
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 1 }, Json("envio.json")["produto"].Select(p => (int)p["tipoCodigo"]));
        }

        [Fact]
        public void Cod_faixa_pelo_regime_tributario()
        {
            TSLIMENDES_DAL.inserir_produtos();
            foreach (var (regime, faixa) in new[] { ("R", "99"), ("P", "98"), ("N", "0") })
            {
                // Expected mapping from regtribimd to codFaixa in the request header: R gives 99,
                // P gives 98, N gives 0. Statuses are reset before each pass so the products are
                // sent again.
                Sql($"UPDATE tsc008a SET regtribimd = '{regime}'");
                Sql("UPDATE tslimendes SET status = 0");
                FUNC_DAL.imposto_produtos_imendes(0);
                Assert.Equal(faixa, (string)Json("envio.json")["cabecalho"]["codFaixa"]);
            }
        }

        [Fact]
        public void Produtos_enviados_em_lotes_de_500()
        {
            // Inserts 501 products, codes 10 to 510 with barcodes 1010 to 1510. With the 4 sample
            // products that makes 505, so the last envio.json written holds 505 - 500 = 5. The 501
            // new barcodes plus product 4 are missing from the catalog, giving 502 at status 1.
            Sql("INSERT INTO tslc003 (CODIGO, CODBAR, DESCPRO) WITH RECURSIVE n (i) AS (SELECT 10 UNION ALL SELECT i + 1 FROM n WHERE i < 510) "
                + "SELECT i, 1000 + i, 'LOTE' FROM n");
            Requisitar();
            Assert.Equal(5, Json("envio.json")["produto"].Count());
            Assert.Equal(502, Valor<int>("SELECT COUNT(*) FROM tslimendes WHERE status = 1"));
        }

        [Fact]
        public void Simples_nacional_usa_csosn_e_zera_icms()
        {
            // With regtribimd S, every product is expected to get aliicms 0, reducao 100 and CST
            // 0102 or 0500; the SP row of tslc037b for SEQ037 1 is expected to match.
            Sql("UPDATE tsc008a SET regtribimd = 'S'");
            Requisitar();
            TSLIMENDES_DAL.atualiza_tslc003();
            Assert.Equal("1:0.0000:100.0000:0102 2:0.0000:100.0000:0500 3:0.0000:100.0000:0102",
                Coluna("p.CODIGO, p.aliicms, p.reducao, c.CODIGO", "tslc003 p INNER JOIN tslc036 c ON c.seq = p.cst"));
            Assert.Equal("0.0000:100.0000:0102", Coluna("b.ICMS, b.RED, c.CODIGO", "tslc037b b INNER JOIN tslc036 c ON c.seq = b.ST", "b.SEQ037 = 1 AND b.UF = 'SP'"));
        }

        [Fact]
        public void Cst_040_sem_icms_pdv_zera_icms_e_grava_reducao_0_usa_icms_pdv()
        {
            // Sets cst 040 in the first rule of groups 0 and 1, with gravaReducao 0. Product 2 is
            // expected to get aliicms 0 and reducao 100, while products 1 and 3 keep 18 and 7 with
            // reducao 0.
            EditarCatalogo(g =>
            {
                g[0]["regra"][0]["cst"] = "040";
                g[1]["regra"][0]["cst"] = "040";
            });
            Program.config.gravaReducao = 0;
            Requisitar();
            TSLIMENDES_DAL.atualiza_tslc003();
            Assert.Equal("1:18.0000:0.0000 2:0.0000:100.0000 3:7.0000:0.0000", Coluna("CODIGO, aliicms, reducao", "tslc003", "imendes = 1"));
        }

        [Fact]
        public void Resposta_sem_ok_vai_para_o_log_e_nada_e_gravado()
        {
            // An 8-digit CNPJ fails the server's 14-digit check, so its answer carries "CNPJ
            // inválido". The log is expected to show the message twice, and nothing is written:
            // every product stays at status 1 and tslimendes_uf stays empty.
            Sql("UPDATE tsc008a SET EMPCNPJ = '12345678'");
            AbrirTela();
            Clicar("btnSincronizar");
            Assert.Contains(Log(), l => l.EndsWith(" - Buscando Impostos - CNPJ inválido"));
            Assert.Contains(Log(), l => Regex.IsMatch(l, @"^[0-9/ :]+ - CNPJ inválido$"));
            Assert.Equal("1:1 2:1 3:1 4:1", Coluna("codprod, status", "tslimendes"));
            Assert.Equal(0, Valor<int>("SELECT COUNT(*) FROM tslimendes_uf"));
        }

        [Fact]
        public void Login_recusado_deixa_os_produtos_como_devolvidos()
        {
            // The server answers 401 before writing a response body, so no retorno.json appears
            // and all four products stay at status 1.
            Program.config.senha = "errada";
            Requisitar();
            Assert.False(File.Exists("retorno.json"));
            Assert.Equal("1:1 2:1 3:1 4:1", Coluna("codprod, status", "tslimendes"));
        }

        [Fact]
        public void Codigo_de_barras_com_letras_nunca_e_enviado()
        {
            Requisitar();
            // After a first request, product 1's barcode gets a letter and every status goes back
            // to 0. Only the other three barcodes are expected in the resend. Product 1 keeps that
            // barcode at status 0, and product 5 has no tslimendes row.
            Sql("UPDATE tslc003 SET CODBAR = 'A7891000100103' WHERE CODIGO = 1");
            Sql("UPDATE tslimendes SET status = 0");
            FUNC_DAL.imposto_produtos_imendes(0);
            Assert.Equal(new[] { "7894900011517", "7891910000197", "7890000001236" }, Json("envio.json")["produto"].Select(p => (string)p["codigo"]));
            Assert.Equal("1:A7891000100103:0", Coluna("codprod, codigo, status", "tslimendes", "codprod IN (1, 5)"));
        }
    }
}
