/*
 * Synchronizes product tax data between local MySQL tables (tslimendes, tslimendes_uf) and a
 * remote service reached through IMENDES_DAL. Each public entry point reads the first company row
 * from EMPRESA_DAL for the CNPJ and other header fields, selects products through TSLIMENDES_DAL,
 * sends them in batches and writes the results back. imposto_produtos_imendes hands its responses
 * to atualiza_impostos, which builds one product row and one row per UF rule, removes each matched
 * product from the request list and passes the leftovers to atualiza_req. alterados_imendes hands
 * its response to atualiza_alt. The entry points catch exceptions and log them through
 * DB_Util.gravalog instead of rethrowing.
 */
using SincronizadorImendes.DTO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SincronizadorImendes.DAL
{
    public static class FUNC_DAL
    {

        /// <summary>
        /// Sends the products from listprod_remov to consulta_devolvidos in chunks of 100. One
        /// request object is reused, and only dados.produtos is swapped on each pass. An exception,
        /// including an empty company list at [0], is logged and skips all remaining chunks.
        /// </summary>
        public static void remove_devolvidos()
        {
            RDEVENV_DTO rde = new RDEVENV_DTO();
            try
            {
                // Indexing [0] throws when select_empresa returns no rows; the catch below turns
                // that into a log line.
                TSC008A_DTO emp = EMPRESA_DAL.select_empresa()[0];
                rde.dados = new DadosDev_DTO();
                rde.dados.cnpj = emp.EMPCNPJ;
                List<RDEV_Produto> list_prod = TSLIMENDES_DAL.listprod_remov();
                
               

                DB_Util.gravalog("Removendo Devolvidos");
                foreach (List<RDEV_Produto> lst in DB_Util.SplitList(list_prod, 100).ToList())
                {
                    // Each call sees only the current chunk, because the previous chunk's list is
                    // replaced rather than appended to.
                    rde.dados.produtos = lst;
                    IMENDES_DAL.consulta_devolvidos(rde);
                }
            }
            catch (Exception ex)
            {
                DB_Util.gravalog("Erro Removendo Devolvidos: " + ex.Message);
            }

        }


        /// <summary>
        /// Returns the products from listprod_devolvidos, logging the count. On any exception it
        /// logs and returns an empty list, so a caller cannot tell a failure from "no products"
        /// without reading the log.
        /// </summary>
        public static List<Devolvidos_DTO> lista_devolvidos()
        {
            try
            {
                DB_Util.gravalog("Selecionando Devolvidos");
                List<Devolvidos_DTO> list_prod = TSLIMENDES_DAL.listprod_devolvidos();
                // A null result from listprod_devolvidos fails here on Count and falls into the
                // catch, which returns an empty list.
                DB_Util.gravalog(string.Format("Selecionando Devolvidos - Produtos retornados: {0}", list_prod.Count));
                return list_prod;
                
            }
            catch (Exception ex)
            {
                DB_Util.gravalog("Erro Listar Devolvidos: " + ex.Message);
                return new List<Devolvidos_DTO>();    
            }

        }

        /// <summary>
        /// Makes a single request for changed products using the company CNPJ and the fixed UF
        /// "SP", not the company's EMPEST as imposto_produtos_imendes does. The response is wrapped
        /// in a list only when its header message is exactly "OK". A null or non-OK response
        /// therefore leaves the list empty, and atualiza_alt does nothing.
        /// </summary>
        public static void alterados_imendes()
        {
            List<AltRetorno_DTO> ret_alterados = new List<AltRetorno_DTO>();
            AltRetorno_DTO ret_alterado;
            AltEnvio_DTO envio = new AltEnvio_DTO();

            try
            {
                TSC008A_DTO emp = EMPRESA_DAL.select_empresa()[0];
                envio.CNPJ = emp.EMPCNPJ.ToString();
                envio.UF = "SP";


                DB_Util.gravalog("Requisitando Alteração");
               

                ret_alterado = IMENDES_DAL.consulta_alterados(envio);
                                             
                if (ret_alterado != null)
                {
                    // The comparison is exact and case-sensitive. Any other text is logged, and
                    // the products in that response are dropped.
                    if (ret_alterado.cabecalho.mensagem != "OK")
                        DB_Util.gravalog(ret_alterado.cabecalho.mensagem);
                    else
                        ret_alterados.Add(ret_alterado);
                }

                // Runs even when the list is empty. In that case the loop in atualiza_alt simply
                // does not execute.
                atualiza_alt(ret_alterados);
            }
            catch (Exception ex)
            {
                DB_Util.gravalog("Erro Alterados: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets status 9 with one UPDATE per returned product. Rows are matched on codigo rather
        /// than codprod, so every row sharing that code is flagged. There is no try here, so a
        /// database error ends the loop and is caught and logged by alterados_imendes.
        /// </summary>
        public static void atualiza_alt(List<AltRetorno_DTO> req)
        {
            foreach (AltRetorno_DTO alt in req)
            {
                DB_Util.gravalog(string.Format("Carregando Alterações: {0}", alt.produto.Count));
                foreach (Produto produto in alt.produto)
                {
                    DB_Util.gravalog("Carregando Alteração Produto: " + produto.codigo);
                    DB_Util.ExecuteNonQuery("UPDATE tslimendes SET status = 9 WHERE codigo = @codigo", (p) =>
                    {
                        p.Add("@codigo", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = produto.codigo;
                    });
                }
            }
        }

        /// <summary>
        /// The status argument is passed to produtos_req to choose which products are sent. Here it
        /// only selects the log prefix: 0 gives "Buscando Impostos" and any other value gives
        /// "Buscando Impostos Alterados". The header is built once from the company row and reused
        /// for every batch of 500.
        /// </summary>
        public static void imposto_produtos_imendes(int status = 0)
        {
            List<IMPOSTOS_DTO_RET> lista_retorno = new List<IMPOSTOS_DTO_RET>();
            List<IMPOSTOS_DTO_ENV.Produto> list_prod = new List<IMPOSTOS_DTO_ENV.Produto>();
            IMPOSTOS_DTO_ENV env = new IMPOSTOS_DTO_ENV();

            try
            {
                DB_Util.gravalog("Buscando Impostos - Selecionando produtos");
                TSC008A_DTO emp = EMPRESA_DAL.select_empresa()[0];
                env.cabecalho = new IMPOSTOS_DTO_ENV.Cabecalho();
                env.cabecalho.cnpj = emp.EMPCNPJ;
                env.cabecalho.cnae = emp.CNAE;
                // int.Parse throws on a blank or non-numeric CRT, which aborts the whole run
                // through the outer catch. atualiza_impostos later reads the same field through
                // ObterCrtEmpresa, which falls back to 3 instead.
                env.cabecalho.crt = int.Parse(emp.CRT);
                env.cabecalho.regimeEspecial = emp.regexpimd;
                env.cabecalho.regimeTrib = emp.regtribimd;
                env.cabecalho.contribuinte = int.Parse(emp.contriimd);
                // Only the company's own state, trimmed, is requested, so the responses carry
                // rules for that one UF.
                List<string> ufs = new List<string>
                {
                    emp.EMPEST.Trim()
                };
                env.uf = ufs;

                list_prod = TSLIMENDES_DAL.produtos_req(status);

                if (status == 0)
                    DB_Util.gravalog("Buscando Impostos - Produtos Selecionados: " + list_prod.Count.ToString() + " - Requisitando");
                else
                    DB_Util.gravalog("Buscando Impostos Alterados - Produtos Selecionados: " + list_prod.Count.ToString() + " - Requisitando");

                List<List<IMPOSTOS_DTO_ENV.Produto>> lista = DB_Util.SplitList(list_prod, 500).ToList();

                // The same env object is reused, and only its produto list changes between
                // batches.
                for (int i = 0; i < lista.Count; i++)
                {
                    env.produto = lista[i];
                    IMPOSTOS_DTO_RET retorno = IMENDES_DAL.regras_fiscais(env);
                    // A batch that returns null is skipped. Its products stay in list_prod and are
                    // later marked by atualiza_req as unanswered.
                    if (retorno != null)
                    {
                        // A non-OK header is only logged. The response is still added, so any
                        // groups it carries are processed, and its message is stored on each row.
                        if (retorno.cabecalho.mensagem != "OK")
                        {
                            if (status == 0)
                                DB_Util.gravalog("Buscando Impostos - " + retorno.cabecalho.mensagem);
                            else
                                DB_Util.gravalog("Buscando Impostos Alterados - " + retorno.cabecalho.mensagem);
                        }
                        lista_retorno.Add(retorno);
                    }
                    
                }

                // list_prod is passed whole. atualiza_impostos removes matched entries from it in
                // place, so after the call it holds only products that got no usable answer.
                atualiza_impostos(lista_retorno, list_prod);
            }
            catch (Exception ex)
            {
                DB_Util.gravalog("Erro Buscando Impostos - " + ex.Message);
            }
        }


        /// <summary>
        /// Maps every product code in every returned group to the product that was sent, collects
        /// product rows and UF rows in memory, and only then writes them. Matching normalizes the
        /// returned code through long.Parse, which drops leading zeros: the returned code
        /// "00078912345" becomes "78912345" and matches only a sent codigo stored exactly as
        /// "78912345". There is no outer try, so a database error propagates to
        /// imposto_produtos_imendes.
        /// </summary>
        public static void atualiza_impostos(List<IMPOSTOS_DTO_RET> lista_retorno, List<IMPOSTOS_DTO_ENV.Produto> req)
        {
            List<TSIMENDES_DTO> impostos = new List<TSIMENDES_DTO>();
            List<TSIMENDES_UF_DTO> regras = new List<TSIMENDES_UF_DTO>();
            TSC008A_DTO emp = EMPRESA_DAL.select_empresa()[0];
            // Unlike the header built in imposto_produtos_imendes, this path tolerates a blank or
            // non-numeric CRT and treats it as 3, which is not Simples Nacional.
            int crtEmpresa = ObterCrtEmpresa(emp.CRT);

            foreach (IMPOSTOS_DTO_RET retorno in lista_retorno)
            {
                foreach (IMPOSTOS_DTO_RET.Grupo grupo in retorno.grupo)
                {
                    foreach (string produto in grupo.produto)
                    {
                        // Any failure for a single code is logged as a duplicate and that code is
                        // skipped. Failures include no match or several matches in Single, a
                        // non-numeric code, or a missing piscofins or ipi group. Because matched
                        // products are removed from req further down, a code that appears a second
                        // time in the responses finds no match here.
                        try
                        {
                            IMPOSTOS_DTO_ENV.Produto enviado = req.Single(a => a.codigo == long.Parse(produto).ToString());
                            int codProd = enviado.codprod;
                            // A non-positive codprod is skipped without being removed, so that
                            // product stays in req and is marked by atualiza_req.
                            if (codProd > 0)
                            {
                                DB_Util.gravalog("Carregando Impostos Produto: " + produto);
                                TSIMENDES_DTO tsimendes = new TSIMENDES_DTO();
                                tsimendes.codprod = codProd;
                                tsimendes.codigo = produto;
                                tsimendes.codigogp = grupo.codigo;
                                tsimendes.ncm = grupo.ncm;
                                tsimendes.cest = grupo.cest;
                                tsimendes.lista = grupo.lista;
                                tsimendes.tipo = grupo.tipo;
                                // A null tipoCodigo on the sent product is stored as 0.
                                tsimendes.tipoCodigo = enviado.tipoCodigo ?? 0;
                                tsimendes.codANP = grupo.codanp;
                                // PIS entry and exit CSTs are normalized to two digits and, for
                                // CRT 1 or 4, remapped by ConverterCstPisCofinsParaSimples using
                                // the nri code.
                                tsimendes.cstEntPis = AjustarCstPisCofins(grupo.piscofins.cstEnt, grupo.piscofins.nri, crtEmpresa);
                                tsimendes.cstSaiPis = AjustarCstPisCofins(grupo.piscofins.cstSai, grupo.piscofins.nri, crtEmpresa);
                                tsimendes.aliqPis = grupo.piscofins.aliqPIS;
                                tsimendes.aliqCofins = grupo.piscofins.aliqCOFINS;
                                tsimendes.nri = grupo.piscofins.nri;
                                tsimendes.cstEntIpi = grupo.ipi.cstEnt;
                                tsimendes.cstSaiIpi = grupo.ipi.cstSai;
                                tsimendes.aliqipi = grupo.ipi.aliqIPI;
                                tsimendes.codenq = grupo.ipi.codenq;
                                tsimendes.ex = grupo.ipi.ex;
                                // Status 2 marks rows that received returned data, whereas
                                // atualiza_req writes 1 and atualiza_alt writes 9.
                                tsimendes.status = 2;
                                // Message and timestamp come from the batch header, so every
                                // product in the same batch gets the same values.
                                tsimendes.msg = retorno.cabecalho.mensagem;
                                tsimendes.dt = retorno.cabecalho.dthr;

                                // NOVOS CAMPOS CBS
                                if (grupo.cbs != null)
                                {
                                    tsimendes.cClassTrib = grupo.cbs.cClassTrib;
                                    tsimendes.cstCbs = grupo.cbs.cst;
                                    tsimendes.aliqCbs = grupo.cbs.aliquota;
                                    tsimendes.redCbs = grupo.cbs.reducao;
                                    tsimendes.redBcCbs = grupo.cbs.reducaoBcCBS;
                                    tsimendes.descCstCbs = grupo.cbs.descrCST;
                                }
                                impostos.Add(tsimendes);
                                // Each rule in the group becomes one UF row tagged with this
                                // product's codprod. A group listing several products therefore
                                // yields a copy of its rules for each product.
                                for (int i = 0; i < grupo.regra.Count; i++)
                                {
                                    TSIMENDES_UF_DTO tsimendes_uf = new TSIMENDES_UF_DTO();
                                    tsimendes_uf.codregra = grupo.regra[i].codigo;
                                    tsimendes_uf.uf = grupo.regra[i].uf;
                                    tsimendes_uf.pICMSPDV = grupo.regra[i].pICMSPDV;
                                    tsimendes_uf.simbPDV = grupo.regra[i].simbPDV;
                                    tsimendes_uf.cst = grupo.regra[i].cst;
                                    tsimendes_uf.csosn = grupo.regra[i].csosn;
                                    tsimendes_uf.aliqicms = grupo.regra[i].aliqicms;
                                    tsimendes_uf.reducaobcicms = grupo.regra[i].reducaobcicms;
                                    tsimendes_uf.reducaobcicmsst = grupo.regra[i].reducaobcicmsst;
                                    tsimendes_uf.aliqicmsst = grupo.regra[i].aliqicmsst;
                                    tsimendes_uf.iva = grupo.regra[i].iva;
                                    tsimendes_uf.fcp = grupo.regra[i].fcp;
                                    tsimendes_uf.pDifer = grupo.regra[i].pDifer;
                                    tsimendes_uf.antecipado = grupo.regra[i].antecipado;
                                    tsimendes_uf.cfopCompra = grupo.regra[i].cfopCompra;
                                    tsimendes_uf.cfopVenda = grupo.regra[i].cfopVenda;
                                    tsimendes_uf.desonerado = grupo.regra[i].desonerado;
                                    tsimendes_uf.cest = grupo.regra[i].cest;
                                    tsimendes_uf.codBenef = grupo.regra[i].codBenef;
                                    tsimendes_uf.excecao = grupo.regra[i].excecao;
                                    tsimendes_uf.codprod = codProd;

                                    // NOVOS CAMPOS IBS
                                    if (grupo.regra[i].ibs != null)
                                    {
                                        tsimendes_uf.ibsUf = grupo.regra[i].ibs.ibsUF;
                                        tsimendes_uf.ibsMun = grupo.regra[i].ibs.ibsMun;
                                        tsimendes_uf.redLiqIbs = grupo.regra[i].ibs.reducaoaliqIBS;
                                        tsimendes_uf.redBcIbs = grupo.regra[i].ibs.reducaoBcIBS;
                                    }

                                    regras.Add(tsimendes_uf);
                                }

                                // Removing the entry marks the product as answered so that
                                // atualiza_req leaves it alone. If two sent entries share this
                                // codprod, Single throws after the rows were already added. The
                                // entry then stays in req, and since atualiza_req runs after the
                                // writes, that row ends with status 1.
                                IMPOSTOS_DTO_ENV.Produto remover = req.Single(r => r.codprod == codProd);
                                req.Remove(remover);
                            }
                        }
                        catch (Exception)
                        {
                            DB_Util.gravalog("Retorno duplicado do produto: " + produto);
                        }
                    }
                }
            }

            // All product updates run before any UF rows, and both run before atualiza_req.
            if (impostos.Count > 0)
            {
                atualiza_tslimendes(impostos);
            }

            if (regras.Count > 0)
            {
                atualiza_tslimendes_uf(regras);
            }

            atualiza_req(req);
        }

        /// <summary>
        /// Issues one UPDATE per product keyed by codprod. codIMendes is kept unless the value sent
        /// is above zero. atualiza_impostos never assigns codIMendes, so the value sent is the DTO
        /// default, and when that is not positive the stored column stays as it was.
        /// </summary>
        private static void atualiza_tslimendes(List<TSIMENDES_DTO> impostos)
        {
            foreach (TSIMENDES_DTO imposto in impostos)
            {
                DB_Util.ExecuteNonQuery(@"
                    UPDATE tslimendes
                    SET
                        status       = @status,
                        codigo       = @codigo,
                        codIMendes   = IF(@codIMendes > 0, @codIMendes, codIMendes),
                        tipoCodigo   = @tipoCodigo,
                        codigogp     = @codigogp,
                        ncm          = @ncm,
                        cest         = @cest,
                        lista        = @lista,
                        tipo         = @tipo,
                        codANP       = @codANP,
                        cstEntPis    = @cstEntPis,
                        cstSaiPis    = @cstSaiPis,
                        aliqPis      = @aliqPis,
                        aliqCofins   = @aliqCofins,
                        nri          = @nri,
                        cstEntIpi    = @cstEntIpi,
                        cstSaiIpi    = @cstSaiIpi,
                        aliqipi      = @aliqipi,
                        codenq       = @codenq,
                        ex           = @ex,
                        dt           = @dt,
                        msg          = @msg,
                        cClassTrib   = @cclasstrib,
                        cstCbs       = @cstcbs,
                        aliqCbs      = @aliqcbs,
                        redCbs       = @redcbs,
                        redBcCbs     = @redbccbs,
                        descCstCbs   = @desccstcbs
                    WHERE codprod = @codprod",
                    (p) =>
                    {
                        // MySQL binds these parameters by name, so their order does not matter,
                        // but each name must match the SQL text exactly, including the lower-case
                        // CBS names.
                        p.Add("@status", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = imposto.status;
                        p.Add("@codigo", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.codigo;
                        p.Add("@codIMendes", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = imposto.codIMendes;
                        p.Add("@tipoCodigo", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = imposto.tipoCodigo;
                        p.Add("@codigogp", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.codigogp;
                        p.Add("@ncm", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.ncm;
                        p.Add("@cest", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.cest;
                        p.Add("@lista", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.lista;
                        p.Add("@tipo", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.tipo;
                        p.Add("@codANP", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.codANP;
                        p.Add("@cstEntPis", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.cstEntPis;
                        p.Add("@cstSaiPis", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.cstSaiPis;
                        p.Add("@aliqPis", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = imposto.aliqPis;
                        p.Add("@aliqCofins", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = imposto.aliqCofins;
                        p.Add("@nri", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.nri;
                        p.Add("@cstEntIpi", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.cstEntIpi;
                        p.Add("@cstSaiIpi", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.cstSaiIpi;
                        p.Add("@aliqipi", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = imposto.aliqipi;
                        p.Add("@codenq", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.codenq;
                        p.Add("@ex", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.ex;
                        p.Add("@dt", MySql.Data.MySqlClient.MySqlDbType.DateTime).Value = imposto.dt;
                        p.Add("@msg", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.msg;
                        p.Add("@codprod", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = imposto.codprod;

                        // NOVOS CAMPOS CBS
                        p.Add("@cclasstrib", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.cClassTrib;
                        p.Add("@cstcbs", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.cstCbs;
                        p.Add("@aliqcbs", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = imposto.aliqCbs;
                        p.Add("@redcbs", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = imposto.redCbs;
                        p.Add("@redbccbs", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = imposto.redBcCbs;
                        p.Add("@desccstcbs", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = imposto.descCstCbs;
                    });
            }
        }

        /// <summary>
        /// For each rule, deletes the existing row for the same codprod and uf and then inserts the
        /// new one. When several rules share a product and UF, each later rule deletes the earlier
        /// one, so the last in the list remains. The ON DUPLICATE KEY clause updates instead of
        /// failing if the insert still collides with a unique key. The delete and the insert are
        /// separate calls.
        /// </summary>
        private static void atualiza_tslimendes_uf(List<TSIMENDES_UF_DTO> regras)
        {
            foreach (TSIMENDES_UF_DTO regra in regras)
            {
                DB_Util.ExecuteNonQuery(@"delete from tslimendes_uf where codprod = @codprod and uf = @uf", (p) =>
                {
                    p.Add("@codprod", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = regra.codprod;
                    p.Add("@uf", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.uf;
                });

                DB_Util.ExecuteNonQuery(@"
                    INSERT INTO tslimendes_uf
                    (
                        codprod, uf, pICMSPDV, simbPDV, cst, csosn, aliqicms, reducaobcicms,
                        reducaobcicmsst, aliqicmsst, iva, fcp, pDifer, antecipado, icmsdeson,
                        cfopCompra, cfopVenda, desonerado, codBenef, excecao, codregra,
                        ibsUf, ibsMun, redLiqIbs, redBcIbs
                    )
                    VALUES
                    (
                        @codprod, @uf, @pICMSPDV, @simbPDV, @cst, @csosn, @aliqicms, @reducaobcicms,
                        @reducaobcicmsst, @aliqicmsst, @iva, @fcp, @pDifer, @antecipado, @icmsdeson,
                        @cfopCompra, @cfopVenda, @desonerado, @codBenef, @excecao, @codregra,
                        @ibsuf, @ibsmun, @redliqibs, @redbcibs
                    )
                    ON DUPLICATE KEY UPDATE
                        pICMSPDV        = @pICMSPDV,
                        simbPDV         = @simbPDV,
                        cst             = @cst,
                        csosn           = @csosn,
                        aliqicms        = @aliqicms,
                        reducaobcicms   = @reducaobcicms,
                        reducaobcicmsst = @reducaobcicmsst,
                        aliqicmsst      = @aliqicmsst,
                        iva             = @iva,
                        fcp             = @fcp,
                        pDifer          = @pDifer,
                        antecipado      = @antecipado,
                        icmsdeson       = @icmsdeson,
                        cfopCompra      = @cfopCompra,
                        cfopVenda       = @cfopVenda,
                        desonerado      = @desonerado,
                        codBenef        = @codBenef,
                        excecao         = @excecao,
                        codregra        = @codregra,
                        ibsUf           = @ibsuf,
                        ibsMun          = @ibsmun,
                        redLiqIbs       = @redliqibs,
                        redBcIbs        = @redbcibs",
                    (p) =>
                    {
                        p.Add("@codprod", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = regra.codprod;
                        p.Add("@uf", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.uf;
                        p.Add("@pICMSPDV", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.pICMSPDV;
                        p.Add("@simbPDV", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.simbPDV;
                        p.Add("@cst", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.cst;
                        p.Add("@csosn", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.csosn;
                        p.Add("@aliqicms", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.aliqicms;
                        p.Add("@reducaobcicms", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.reducaobcicms;
                        p.Add("@reducaobcicmsst", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.reducaobcicmsst;
                        p.Add("@aliqicmsst", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.aliqicmsst;
                        p.Add("@iva", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.iva;
                        p.Add("@fcp", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.fcp;
                        p.Add("@pDifer", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.pDifer;
                        p.Add("@antecipado", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.antecipado;
                        // icmsdeson is never assigned in atualiza_impostos, so the DTO default is
                        // written.
                        p.Add("@icmsdeson", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.icmsdeson;
                        p.Add("@cfopCompra", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = regra.cfopCompra;
                        p.Add("@cfopVenda", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = regra.cfopVenda;
                        p.Add("@desonerado", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.desonerado;
                        p.Add("@codBenef", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.codBenef;
                        p.Add("@excecao", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = regra.excecao;
                        p.Add("@codregra", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = regra.codregra;

                        p.Add("@ibsuf", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.ibsUf;
                        p.Add("@ibsmun", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.ibsMun;
                        p.Add("@redliqibs", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.redLiqIbs;
                        p.Add("@redbcibs", MySql.Data.MySqlClient.MySqlDbType.Decimal).Value = regra.redBcIbs;
                    });
            }
        }
        /// <summary>
        /// For each product that was sent but not matched, sets status 1, clears MSG, stores the
        /// request's tipoCodigo, and records the request time in dt_req.
        /// </summary>
        private static void atualiza_req(List<IMPOSTOS_DTO_ENV.Produto> reqs)
        {
            foreach (IMPOSTOS_DTO_ENV.Produto req in reqs)
            {
                DB_Util.ExecuteNonQuery(@"UPDATE TSLIMENDES SET STATUS = 1, MSG = '', tipoCodigo = @tipocodigo, dt_req = @dtreq WHERE codprod = @codprod",
                (p) =>
                {
                    p.Add("@codprod", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = req.codprod;
                    p.Add("@tipocodigo", MySql.Data.MySqlClient.MySqlDbType.Int32).Value = req.tipoCodigo;
                    // The local time is sent as text in 24-hour "yyyy-MM-dd HH:mm:ss" form, with
                    // no time zone.
                    p.Add("@dtreq", MySql.Data.MySqlClient.MySqlDbType.VarChar).Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                });
            }
        }

        /// <summary>
        /// Returns the company CRT as an integer and falls back to 3 when it is blank or not
        /// numeric. For example, " 1 " gives 1, "" gives 3 and "abc" gives 3. No range check is
        /// done, so "7" gives 7.
        /// </summary>
        private static int ObterCrtEmpresa(string crt)
        {
            if (string.IsNullOrWhiteSpace(crt))
                return 3;

            crt = crt.Trim();

            int crtNumerico;
            if (int.TryParse(crt, out crtNumerico))
                return crtNumerico;

            return 3;
        }

        /// <summary>
        /// Only CRT 1 and CRT 4 count as Simples Nacional. The fallback value 3 is false.
        /// </summary>
        private static bool EmpresaSimplesNacional(int crt)
        {
            return crt == 1 || crt == 4;
        }

        /// <summary>
        /// Trims the CST and left-pads it to two digits, with null treated as empty, so null
        /// becomes "00" and "1" becomes "01". Only two codes change: "01" becomes "49", and "06"
        /// becomes "49" unless nri is exactly "918", in which case it stays "06". Every other code,
        /// such as "04", "05" or "50", comes back padded but unchanged. Longer input such as "123"
        /// is not truncated.
        /// </summary>
        private static string ConverterCstPisCofinsParaSimples(string cst, string nri)
        {
            cst = (cst ?? "").Trim().PadLeft(2, '0');
            nri = (nri ?? "").Trim();

            switch (cst)
            {
                case "01":
                    return "49";

                case "06":
                    if (nri == "918")
                        return "06";
                    return "49";

                case "04":
                    return "04";

                case "05":
                    return "05";

                default:
                    return cst;
            }
        }

        /// <summary>
        /// For a Simples Nacional CRT, applies the conversion above, so CRT 1 with "1" gives "49".
        /// Otherwise it only trims and pads, so CRT 3 with "1" gives "01" and a null CST gives
        /// "00".
        /// </summary>
        private static string AjustarCstPisCofins(string cst, string nri, int crt)
        {
            if (EmpresaSimplesNacional(crt))
                return ConverterCstPisCofinsParaSimples(cst, nri);

            return (cst ?? "").Trim().PadLeft(2, '0');
        }

    }
}
