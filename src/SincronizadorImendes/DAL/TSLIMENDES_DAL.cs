/*
 * Keeps the MySQL work table tslimendes in step with the product table tslc003 and writes the tax
 * data held in tslimendes back onto products and their lookup tables. inserir_produtos adds a row
 * for each product with an all-digit barcode, and produtos_req prunes and resyncs those rows and
 * returns the ones with a given status for a tax request. Rows that reach status 2 are consumed by
 * atualiza_tslc003, which writes PIS/COFINS, the CBS/IBS group in gpfiscal, per-UF NCM rules in
 * tslc037/tslc037b, CFOP, CST and ICMS rate lookups, and then moves each fully written row to
 * status 3. Rows with status 1 are only read, by the two listing methods. All database access goes
 * through DB_Util, and the only state kept in the class is the static index list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySql.Data.MySqlClient;
using SincronizadorImendes.DTO;

namespace SincronizadorImendes.DAL
{
    /// <summary>
    /// Stateless helpers: every method reads and writes the database directly and opens no explicit
    /// transaction, so each statement stands on its own.
    /// </summary>
    public static class TSLIMENDES_DAL
    {
        /// <summary>
        /// Row shape for SHOW INDEX output; the property is named to match the Key_name column,
        /// which is the only column the index check reads.
        /// </summary>
        public class IndexInfo
        {
            public string Key_name { get; set; }
        }

        /// <summary>
        /// Each entry is used both as the index name and as the indexed column, so every entry must
        /// be a column of tslimendes.
        /// </summary>
        static List<string> indices = new List<string>
        {
            "codigo"
        };

        /// <summary>
        /// Creates each listed index only if no index of that name exists yet, so the method can be
        /// run at every start without error from duplicates.
        /// </summary>
        public static void criar_indices()
        {
            foreach (var item in indices)
            {
                // The index list is re-read for every item, so an index created for an earlier
                // item is already seen when later items are checked.
                var indexes = DB_Util.QueryAuto<IndexInfo>(
                    "SHOW INDEX FROM tslimendes",
                    null
                );

                // Names are compared ignoring case, because SHOW INDEX may report the name in a
                // different case from the list entry.
                if (!indexes.Any(i =>
                    string.Equals(i.Key_name, item, StringComparison.OrdinalIgnoreCase)))
                {
                    // The name is joined straight into the SQL text, so it must come only from the
                    // static list; for "codigo" this runs CREATE INDEX codigo ON tslimendes
                    // (codigo).
                    DB_Util.ExecuteNonQuery(
                        "CREATE INDEX " + item + " ON tslimendes (" + item + ")"
                    );
                }
            }
        }


        /// <summary>
        /// Returns the codIMendes of rows with status 1, a message that is not blank after trimming
        /// and a positive codIMendes; rows whose msg is NULL fail the &lt;&gt; '' test in SQL and
        /// are left out as well.
        /// </summary>
        public static List<RDEV_Produto>listprod_remov()
        {
            var sql = @"select i.codIMendes as id 
                        from tslimendes i where status = 1 and TRIM(i.msg) <> '' and i.codIMendes > 0";
            return DB_Util.QueryAuto<RDEV_Produto>(sql);
        }

        /// <summary>
        /// Lists status 1 rows with product code, barcode, description and the stored message as
        /// the reason; unlike listprod_remov it does not filter on the message, and rows whose
        /// product no longer exists are dropped by the inner join.
        /// </summary>
        public static List<Devolvidos_DTO> listprod_devolvidos()
        {
            var sql = @"select p.CODIGO, p.CODBAR as CodBarras, p.DESCPRO as Descricao, i.msg as Motivo from tslimendes i 
                                    inner join tslc003 p on i.codprod = p.CODIGO
                                    where i.status = 1";
            return DB_Util.QueryAuto<Devolvidos_DTO>(sql);
        }

        /// <summary>
        /// Adds one tslimendes row per product that has none yet, seeded with status 0, codImendes
        /// 0, refeicao 'N' and tipoCodigo 0, and returns the affected-row count from DB_Util.
        /// </summary>
        public static int inserir_produtos()
        {
           
            // The REGEXP needs at least one digit and nothing else, so '7891234567890' qualifies
            // while an empty, NULL or '789-123' barcode does not.
            var sql = @"INSERT INTO tslimendes
            (
                codprod,
                codigo,
                status,
                codImendes,
                refeicao,
                tipoCodigo
            )
            SELECT 
                t.CODIGO,        
                t.CODBAR,        
                0,               
                0,              
                'N',             
                0                
            FROM tslc003 t
            WHERE t.CODBAR REGEXP '^[0-9]+$'
              AND NOT EXISTS (
                SELECT 1
                FROM tslimendes m
                WHERE m.codprod = t.CODIGO
            );";
            return DB_Util.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Queues every product for a new request: new products are seeded first, then every row,
        /// old and new, is set to status 0 so that the default call to produtos_req returns all of
        /// them.
        /// </summary>
        public static void req_todos()
        {
            inserir_produtos();
            DB_Util.ExecuteNonQuery("UPDATE tslimendes SET status = 0");
        }

        /// <summary>
        /// Prepares tslimendes and returns the rows with the given status, joined to product
        /// descriptions, for building a tax request.
        /// </summary>
        public static List<IMPOSTOS_DTO_ENV.Produto> produtos_req(int status = 0)
        {
            // The cleanup runs only for the default status 0 call; it deletes rows whose product
            // is gone and casts codigo to an unsigned number so leading zeros drop, e.g. '000123'
            // becomes 123.
            if(status == 0)
            {
                DB_Util.ExecuteNonQuery("delete from tslimendes where codprod not in (select codigo from tslc003)");
                DB_Util.ExecuteNonQuery("update tslimendes set codigo = Cast(codigo AS UNSIGNED) where status = 0");
            }
            // Runs on every call: when a product's barcode changed, the stored code is replaced
            // and the row goes back to status 0 with tipocodigo 0; both sides are padded to 16
            // zeros so '000123' and '123' count as equal and trigger nothing. A row reset here is
            // returned only when status is 0.
            DB_Util.ExecuteNonQuery(@"update tslimendes a inner join tslc003 b on a.codprod = b.codigo set a.codigo = b.codbar,a.status = 0,a.tipocodigo = 0 
                where lpad(a.codigo,16,'0') <> lpad(b.codbar,16,'0')");

            // Only rows whose code is all digits are returned, so a row holding an empty or
            // non-numeric barcode stays out of the request even at the right status.
            return DB_Util.QueryAuto<IMPOSTOS_DTO_ENV.Produto>(
                @"select i.codprod, i.CODIGO, p.DESCPRO as descricao, i.refeicao, i.tipocodigo from tslimendes i 
                inner join tslc003 p on i.codprod = p.codigo where i.status = @status and i.codigo REGEXP '^[0-9]+$'",
                delegate (MySqlParameterCollection p)
                {
                    // The status is passed as a parameter, so any integer can be asked for; the
                    // cleanup above still depends on it being 0.
                    p.Add("@status", MySqlDbType.Int32).Value = status;
                });
        }

        /// <summary>
        /// Applies each status 2 row to its product: the CBS/IBS group id, PIS/COFINS, NCM, CEST
        /// and ANP code on tslc003, then for every UF row the NCM rule, CFOP, CST and ICMS rate
        /// lookups, and, for the company's own UF, the ICMS fields on the product, ending with
        /// status 3. Any exception ends the whole run, but writes already made stay, because
        /// nothing is rolled back.
        /// </summary>
        public static void atualiza_tslc003()
        {
            try
            {
                // Takes the first company row; an empty result throws at the index and lands in
                // the catch block, so nothing is updated.
                var empresa = EMPRESA_DAL.select_empresa()[0];
                // A null or empty state falls back to "SP"; a value of only spaces is not caught
                // by the test and becomes "" after Trim.
                string uf = string.IsNullOrEmpty(empresa.EMPEST) ? "SP" : empresa.EMPEST.Trim().ToUpper();

                // Status 2 rows are read in full here; each is handled independently, so one
                // product failing does not stop later products unless an exception is thrown.
                var imposto_itens = DB_Util.QueryAuto<TSIMENDES_DTO>(@"SELECT * FROM tslimendes WHERE status = 2");

                DB_Util.gravalog("Produtos a serem atualizados: " + imposto_itens.Count.ToString());
                // qtd holds the affected-row count of the last write and decides every later
                // success check; contador counts products handled and feeds the progress log.
                int qtd = 0;
                int contador = 0;
                foreach (var imposto in imposto_itens)
                {
                    // All UF rows of the product are read once and used both to find the local UF
                    // and for the per-UF loop further down.
                    string sql = "SELECT * FROM tslimendes_uf WHERE codprod = @codprod ";

                    var itens = DB_Util.QueryAuto<TSIMENDES_UF_DTO>(sql,
                     p =>
                     {
                         p.Add("@codprod", MySqlDbType.Int32).Value = imposto.codprod;
                     });

                    // The local UF row is matched after trimming and upper-casing, the same way uf
                    // was normalised above.
                    var imposto_uf_local = itens.FirstOrDefault(p => p.uf.Trim().ToUpper() == uf);

                   

                    // When the product has no row for the company's UF, idfiscal stays 0 and the
                    // product is written with IDFISCAL 0.
                    int idfiscal = 0;

                    if (imposto_uf_local != null)
                    {
                        // Looks for a gpfiscal group whose nine CBS/IBS values all match this
                        // product; a result of 0 is treated as no match.
                        idfiscal = DB_Util.ExecuteScalar<int>(
                        @"SELECT IDFISCAL FROM gpfiscal WHERE CCLASSTRIB = @cclasstrib AND ALI_CBS = @alicbs AND IBS_UF = @ibsuf AND 
                        IBS_MUN = @ibsmun AND CST_CBS = @cstcbs AND REDALI_CBS = @redalicbs AND REDBC_CBS = @redbccbs AND REDALI_IBS = @redaliibs AND REDBC_IBS = @redbcibs",
                        delegate (MySqlParameterCollection p)
                        {
                            p.Add("@cclasstrib", MySqlDbType.VarChar).Value = imposto.cClassTrib;
                            p.Add("@alicbs", MySqlDbType.Decimal).Value = imposto.aliqCbs;
                            p.Add("@ibsuf", MySqlDbType.Decimal).Value = imposto_uf_local.ibsUf;
                            p.Add("@ibsmun", MySqlDbType.Decimal).Value = imposto_uf_local.ibsMun;
                            p.Add("@cstcbs", MySqlDbType.VarChar).Value = imposto.cstCbs;
                            p.Add("@redalicbs", MySqlDbType.Decimal).Value = imposto.redCbs;
                            p.Add("@redbccbs", MySqlDbType.Decimal).Value = imposto.redBcCbs;
                            p.Add("@redaliibs", MySqlDbType.Decimal).Value = imposto_uf_local.redLiqIbs;
                            p.Add("@redbcibs", MySqlDbType.Decimal).Value = imposto_uf_local.redBcIbs;
                        });

                        // The new group takes its name from the CBS CST description; any other
                        // columns are left to their table defaults.
                        if (idfiscal == 0)// caso não retorne o id insere na table gpfiscal
                        {
                            qtd = DB_Util.ExecuteNonQuery(
                            @"INSERT INTO gpfiscal (NOME,CCLASSTRIB,ALI_CBS,REDALI_CBS,REDBC_CBS,REDALI_IBS,REDBC_IBS,IBS_UF,IBS_MUN,CST_CBS) VALUES 
                            (@nome,@cclasstrib,@alicbs,@redalicbs,@redbccbs,@redaliibs,@redbcibs,@ibsuf,@ibsmun,@cstcbs)",
                            delegate (MySqlParameterCollection p)
                            {
                                p.Add("@nome", MySqlDbType.VarChar).Value = imposto.descCstCbs;
                                p.Add("@cclasstrib", MySqlDbType.VarChar).Value = imposto.cClassTrib;
                                p.Add("@alicbs", MySqlDbType.Decimal).Value = imposto.aliqCbs;
                                p.Add("@redalicbs", MySqlDbType.Decimal).Value = imposto.redCbs;
                                p.Add("@redbccbs", MySqlDbType.Decimal).Value = imposto.redBcCbs;
                                p.Add("@redaliibs", MySqlDbType.Decimal).Value = imposto_uf_local.redLiqIbs;
                                p.Add("@redbcibs", MySqlDbType.Decimal).Value = imposto_uf_local.redBcIbs;
                                p.Add("@ibsuf", MySqlDbType.Decimal).Value = imposto_uf_local.ibsUf;
                                p.Add("@ibsmun", MySqlDbType.Decimal).Value = imposto_uf_local.ibsMun;
                                p.Add("@cstcbs", MySqlDbType.VarChar).Value = imposto.cstCbs;
                            });
                            // After a successful insert the id is read back with the same nine
                            // values, so the new group is found the same way an existing one would
                            // be.
                            if (qtd > 0)
                            {
                                idfiscal = DB_Util.ExecuteScalar<int>(
                                @"SELECT IDFISCAL FROM gpfiscal WHERE CCLASSTRIB = @cclasstrib AND ALI_CBS = @alicbs AND IBS_UF = @ibsuf AND 
                            IBS_MUN = @ibsmun AND CST_CBS = @cstcbs AND REDALI_CBS = @redalicbs AND REDBC_CBS = @redbccbs AND REDALI_IBS = @redaliibs AND REDBC_IBS = @redbcibs",
                                delegate (MySqlParameterCollection p)
                                {
                                    p.Add("@cclasstrib", MySqlDbType.VarChar).Value = imposto.cClassTrib;
                                    p.Add("@alicbs", MySqlDbType.Decimal).Value = imposto.aliqCbs;
                                    p.Add("@ibsuf", MySqlDbType.Decimal).Value = imposto_uf_local.ibsUf;
                                    p.Add("@ibsmun", MySqlDbType.Decimal).Value = imposto_uf_local.ibsMun;
                                    p.Add("@cstcbs", MySqlDbType.VarChar).Value = imposto.cstCbs;
                                    p.Add("@redalicbs", MySqlDbType.Decimal).Value = imposto.redCbs;
                                    p.Add("@redbccbs", MySqlDbType.Decimal).Value = imposto.redBcCbs;
                                    p.Add("@redaliibs", MySqlDbType.Decimal).Value = imposto_uf_local.redLiqIbs;
                                    p.Add("@redbcibs", MySqlDbType.Decimal).Value = imposto_uf_local.redBcIbs;
                                });
                            }
                        }
                    }

                    // Writes PIS/COFINS CSTs and rates, CEST, NCM, the imendes flag and the
                    // gpfiscal id onto the product; whether this changed a row decides whether the
                    // UF rows are processed at all.
                    string sql_imposto =
                    @"
                    UPDATE tslc003
                    SET
                        tppis      = @tppis,
                        tppise     = @tppise,
                        alipis     = @alipis,
                        tpcofinss  = @tpcofinss,
                        tpcofinse  = @tpcofinse,
                        alicofins  = @alicofins,
                        cest       = @cest,
                        ncm        = @ncm,
                        imendes    = 1,
                        IDFISCAL   = @idfiscal,
                        codanp     = @codanp
                    WHERE codigo  = @codigo";

                    qtd = DB_Util.ExecuteNonQuery(sql_imposto,
                    delegate (MySqlParameterCollection p)
                    {
                        p.Add("@tppis", MySqlDbType.VarChar).Value = imposto.cstSaiPis;
                        p.Add("@tppise", MySqlDbType.VarChar).Value = imposto.cstEntPis;
                        p.Add("@alipis", MySqlDbType.Decimal).Value = imposto.aliqPis;

                        p.Add("@tpcofinss", MySqlDbType.VarChar).Value = imposto.cstSaiPis;
                        p.Add("@tpcofinse", MySqlDbType.VarChar).Value = imposto.cstEntPis;
                        p.Add("@alicofins", MySqlDbType.Decimal).Value = imposto.aliqCofins;

                        // A null CEST becomes "" and the dots are removed, so "28.038.00" is
                        // stored as "2803800".
                        p.Add("@cest", MySqlDbType.VarChar).Value = (imposto.cest ?? "").Replace(".", "");
                        p.Add("@ncm", MySqlDbType.VarChar).Value = imposto.ncm;
                        p.Add("@codigo", MySqlDbType.Int32).Value = imposto.codprod;
                        p.Add("@idfiscal", MySqlDbType.Int32).Value = idfiscal;
                        // A null or empty ANP code is stored as "" rather than NULL.
                        p.Add("@codanp", MySqlDbType.VarChar).Value = (!string.IsNullOrEmpty(imposto.codANP)) ? imposto.codANP : "";
                    });
                    // If the product row was not updated, the UF loop is skipped, qtd stays below
                    // 1, status is not advanced below and the row is picked up again on the next
                    // run.
                    if (qtd > 0)
                    {
                        foreach (var imposto_uf in itens)
                        {

                            string sql_seq037 = @"
                            SELECT seq
                            FROM tslc037
                            WHERE descricao = @descricao
                              AND regraim   = @regraim";

                            // Finds the NCM rule sequence for this NCM and rule code; 0 means no
                            // rule yet and leads to the insert branch below.
                            int seq_ncm = DB_Util.ExecuteScalar<int>(
                                sql_seq037,
                                delegate (MySqlParameterCollection p)
                                {
                                    p.Add("@descricao", MySqlDbType.VarChar).Value = imposto.ncm;
                                    p.Add("@regraim", MySqlDbType.Int32).Value = imposto_uf.codregra;
                                }
                            );

                            // Makes sure the sale CFOP exists in tslc006, with the code used as
                            // both name and value, because the tslc037b and tslc003 writes below
                            // resolve CODCFOP and cfop through a subquery on this table.
                            if (DB_Util.ExecuteScalar<int>(
                        "SELECT seq FROM tslc006 WHERE cfop = @cfop LIMIT 1",
                        delegate (MySqlParameterCollection p)
                        {
                            p.Add("@cfop", MySqlDbType.VarChar).Value = imposto_uf.cfopVenda.ToString();
                        }) == 0)
                            {
                                DB_Util.ExecuteNonQuery(
                                @"INSERT INTO tslc006 (NATOP, CFOP) VALUE (@cfop,@cfop)",
                                delegate (MySqlParameterCollection p)
                                {
                                    p.Add("@cfop", MySqlDbType.VarChar).Value = imposto_uf.cfopVenda.ToString();
                                });
                            }

                            // Aqui verifica se o comando regime trib siple esta "S" e trata os valores
                            if (empresa.regtribimd == "S" && imposto_uf.csosn.Trim() != String.Empty)
                            {
                                // Under the simplified regime with a CSOSN, ICMS and ICMS-ST rates
                                // are zeroed and the base reduction is set to 100.
                                imposto_uf.aliqicms = 0;
                                imposto_uf.pICMSPDV = 0;
                                imposto_uf.reducaobcicms = 100;
                                imposto_uf.aliqicmsst = 0;
                                imposto_uf.reducaobcicmsst = 0;
                                // The CSOSN is padded to four characters, so "102" becomes "0102",
                                // before it is used as the CST code below.
                                imposto_uf.csosn = imposto_uf.csosn.PadLeft(4, '0');
                            }

                           

                            // The code stored as the CST is the CSOSN under regtribimd "S" and the
                            // CST otherwise; under "S" with a blank CSOSN the blank value is used
                            // as it stands.
                            string confcst = "";
                            if (empresa.regtribimd == "S")
                            {
                                confcst = imposto_uf.csosn;
                            }
                            else
                            {
                                confcst = imposto_uf.cst;
                            }

                            // Makes sure the code exists in tslc036, found by either codigo or
                            // descricao, so the ST and cst subqueries below can resolve it.
                            if (DB_Util.ExecuteScalar<int>(
                                        "SELECT seq FROM tslc036 WHERE codigo = @codigo or descricao = @codigo LIMIT 1",
                                        delegate (MySqlParameterCollection p)
                                        {
                                            p.Add("@codigo", MySqlDbType.VarChar).Value = confcst;
                                        }
                                    ) == 0)
                            {
                                DB_Util.ExecuteNonQuery(
                                @"INSERT INTO tslc036 (CODIGO, DESCRICAO) VALUE (@codigo, @codigo)",
                                delegate (MySqlParameterCollection p)
                                {
                                    p.Add("@codigo", MySqlDbType.VarChar).Value = confcst;
                                });
                            }

                            // The CST is left-padded to three characters before comparing, so "60"
                            // also matches; for this CST the ICMS and ICMS-ST values are zeroed
                            // with a reduction of 100.
                            if (imposto_uf.cst.PadLeft(3, '0') == "060")
                            {
                                imposto_uf.aliqicms = 0;
                                imposto_uf.pICMSPDV = 0;
                                imposto_uf.reducaobcicms = 100;
                                imposto_uf.aliqicmsst = 0;
                                imposto_uf.reducaobcicmsst = 0;
                            }

                            // CST 040 is zeroed the same way only when no PDV rate is given, so a
                            // 040 row with a PDV rate keeps it for the next step.
                            if (imposto_uf.cst.PadLeft(3, '0') == "040" && imposto_uf.pICMSPDV == 0)
                            {
                                imposto_uf.aliqicms = 0;
                                imposto_uf.pICMSPDV = 0;
                                imposto_uf.reducaobcicms = 100;
                                imposto_uf.aliqicmsst = 0;
                                imposto_uf.reducaobcicmsst = 0;
                            }

                            // With gravaReducao at 0 the PDV rate replaces the ICMS rate and
                            // reduction is dropped; e.g. aliqicms 18 with reduction 33.33 and
                            // pICMSPDV 12 is stored as 12 with reduction 0.
                            if (imposto_uf.pICMSPDV > 0 && Program.config.gravaReducao == 0)
                            {
                                imposto_uf.aliqicms = imposto_uf.pICMSPDV;
                                imposto_uf.reducaobcicms = 0;
                            }

                            // With an existing rule, this UF's tslc037b row for SEQ037D 1 is
                            // updated; ST and CODCFOP are looked up by subquery, so the tslc036
                            // and tslc006 inserts above must run first. The ST subquery matches
                            // codigo only, not descricao.
                            if (seq_ncm > 0)
                            {
                                sql_seq037 = @"
                                UPDATE tslc037b
                                SET
                                    SEQ039 = 1,
                                    RED    = @red,
                                    ICMS   = @icms,
                                    ST     = (SELECT seq FROM tslc036 WHERE codigo = @codigoCst LIMIT 1),
                                    ICMSST = @icmsst,
                                    PIS    = @pis,
                                    COFINS = @cofins,
                                    CODCFOP = (SELECT seq FROM tslc006 WHERE cfop = @cfop LIMIT 1)
                                WHERE
                                    SEQ037 = @seq037
                                    AND UF = @uf
                                    AND SEQ037D = 1";

                                qtd = DB_Util.ExecuteNonQuery(sql_seq037,
                                delegate (MySqlParameterCollection p)
                                {
                                    p.Add("@seq037", MySqlDbType.Int32).Value = seq_ncm;
                                    p.Add("@uf", MySqlDbType.VarChar).Value = imposto_uf.uf;
                                    p.Add("@red", MySqlDbType.Decimal).Value = imposto_uf.reducaobcicms;
                                    p.Add("@icms", MySqlDbType.Decimal).Value = imposto_uf.aliqicms;
                                    p.Add("@codigoCst", MySqlDbType.VarChar).Value = confcst;
                                    p.Add("@icmsst", MySqlDbType.Decimal).Value = imposto_uf.aliqicmsst;
                                    p.Add("@pis", MySqlDbType.Decimal).Value = imposto.aliqPis;
                                    p.Add("@cofins", MySqlDbType.Decimal).Value = imposto.aliqCofins;
                                    p.Add("@cfop", MySqlDbType.VarChar).Value = imposto_uf.cfopVenda;
                                });

                                // No row matched for this rule and UF, so one is inserted with the
                                // same values.
                                if (qtd < 1)
                                {
                                    sql_seq037 = @"
                                    INSERT INTO tslc037b
                                    (
                                        SEQ039, RED, ICMS, ST, ICMSST, PIS, COFINS,
                                        SEQ037D, CODCFOP, SEQ037, UF
                                    )
                                    VALUES
                                    (
                                        1,
                                        @red,
                                        @icms,
                                        (SELECT seq FROM tslc036 WHERE codigo = @codigoCst LIMIT 1),
                                        @icmsst,
                                        @pis,
                                        @cofins,
                                        1,
                                        (SELECT seq FROM tslc006 WHERE cfop = @cfop LIMIT 1),
                                        @seq037,
                                        @uf
                                    )";

                                    qtd = DB_Util.ExecuteNonQuery(sql_seq037,
                                    delegate (MySqlParameterCollection p)
                                    {
                                        p.Add("@red", MySqlDbType.Decimal).Value = imposto_uf.reducaobcicms;
                                        p.Add("@icms", MySqlDbType.Decimal).Value = imposto_uf.aliqicms;
                                        p.Add("@codigoCst", MySqlDbType.VarChar).Value = confcst;
                                        p.Add("@icmsst", MySqlDbType.Decimal).Value = imposto_uf.aliqicmsst;
                                        p.Add("@pis", MySqlDbType.Decimal).Value = imposto.aliqPis;
                                        p.Add("@cofins", MySqlDbType.Decimal).Value = imposto.aliqCofins;
                                        p.Add("@cfop", MySqlDbType.VarChar).Value = imposto_uf.cfopVenda;
                                        p.Add("@seq037", MySqlDbType.Int32).Value = seq_ncm;
                                        p.Add("@uf", MySqlDbType.VarChar).Value = imposto_uf.uf;
                                    });
                                }
                            }
                            else // caso não encontra o seq, segue para inserir tanto da table tslc037 como da table tslc037b
                            {
                                // No rule yet: a tslc037 row is created from the trimmed NCM and
                                // the rule code, then its sequence is read back.
                                qtd = DB_Util.ExecuteNonQuery(
                                @"INSERT INTO tslc037 (DESCRICAO, regraim) value (@descricao, @regraim)",
                                delegate (MySqlParameterCollection p)
                                {
                                    p.Add("@descricao", MySqlDbType.VarChar).Value = imposto.ncm.Trim();
                                    p.Add("@regraim", MySqlDbType.Int32).Value = imposto_uf.codregra;
                                });

                                if (qtd > 0)
                                {
                                    seq_ncm = DB_Util.ExecuteScalar<int>("SELECT seq FROM tslc037 WHERE descricao = @descricao and regraim = @regraim",
                                    delegate (MySqlParameterCollection p)
                                    {
                                        p.Add("@descricao", MySqlDbType.VarChar).Value = imposto.ncm.Trim();
                                        p.Add("@regraim", MySqlDbType.Int32).Value = imposto_uf.codregra;
                                    });

                                    if (seq_ncm > 0)
                                    {
                                        // Seeds a blank tslc037b row for each UF code in
                                        // verifica037b's list when the rule has none, so the
                                        // update below finds this UF's row; a UF outside that list
                                        // falls through to the insert.
                                        verifica037b(seq_ncm, 1, 1);

                                        sql_seq037 = @"
                                        UPDATE tslc037b
                                        SET
                                            SEQ039  = 1,
                                            RED     = @red,
                                            ICMS    = @icms,
                                            ST      = (SELECT seq FROM tslc036 WHERE codigo = @codigoCst LIMIT 1),
                                            ICMSST  = @icmsst,
                                            PIS     = @pis,
                                            COFINS  = @cofins,
                                            CODCFOP = (SELECT seq FROM tslc006 WHERE cfop = @cfop LIMIT 1)
                                        WHERE
                                            SEQ037 = @seq037
                                            AND UF = @uf
                                            AND SEQ037D = 1";

                                        qtd = DB_Util.ExecuteNonQuery(sql_seq037,
                                        delegate (MySqlParameterCollection p)
                                        {
                                            p.Add("@seq037", MySqlDbType.Int32).Value = seq_ncm;
                                            p.Add("@uf", MySqlDbType.VarChar).Value = imposto_uf.uf;
                                            p.Add("@red", MySqlDbType.Decimal).Value = imposto_uf.reducaobcicms;
                                            p.Add("@icms", MySqlDbType.Decimal).Value = imposto_uf.aliqicms;
                                            p.Add("@codigoCst", MySqlDbType.VarChar).Value = confcst;
                                            p.Add("@icmsst", MySqlDbType.Decimal).Value = imposto_uf.aliqicmsst;
                                            p.Add("@pis", MySqlDbType.Decimal).Value = imposto.aliqPis;
                                            p.Add("@cofins", MySqlDbType.Decimal).Value = imposto.aliqCofins;
                                            p.Add("@cfop", MySqlDbType.VarChar).Value = imposto_uf.cfopVenda;
                                        });

                                        if (qtd < 1)
                                        {
                                            sql_seq037 = @"
                                            INSERT INTO tslc037b
                                            (
                                                SEQ039,
                                                RED,
                                                ICMS,
                                                ST,
                                                ICMSST,
                                                PIS,
                                                COFINS,
                                                SEQ037D,
                                                CODCFOP,
                                                SEQ037,
                                                UF
                                            )
                                            VALUES
                                            (
                                                1,
                                                @red,
                                                @icms,
                                                (SELECT seq FROM tslc036 WHERE codigo = @codigoCst LIMIT 1),
                                                @icmsst,
                                                @pis,
                                                @cofins,
                                                1,
                                                (SELECT seq FROM tslc006 WHERE cfop = @cfop LIMIT 1),
                                                @seq037,
                                                @uf
                                            )";

                                            qtd = DB_Util.ExecuteNonQuery(sql_seq037,
                                            delegate (MySqlParameterCollection p)
                                            {
                                                p.Add("@red", MySqlDbType.Decimal).Value = imposto_uf.reducaobcicms;
                                                p.Add("@icms", MySqlDbType.Decimal).Value = imposto_uf.aliqicms;
                                                p.Add("@codigoCst", MySqlDbType.VarChar).Value = confcst;
                                                p.Add("@icmsst", MySqlDbType.Decimal).Value = imposto_uf.aliqicmsst;
                                                p.Add("@pis", MySqlDbType.Decimal).Value = imposto.aliqPis;
                                                p.Add("@cofins", MySqlDbType.Decimal).Value = imposto.aliqCofins;
                                                p.Add("@cfop", MySqlDbType.VarChar).Value = imposto_uf.cfopVenda;
                                                p.Add("@seq037", MySqlDbType.Int32).Value = seq_ncm;
                                                p.Add("@uf", MySqlDbType.VarChar).Value = imposto_uf.uf;
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // The rule could not be read back, so qtd is set to 0 to
                                        // take the error path below.
                                        qtd = 0;
                                    }
                                }
                            }// fim verificação seq037

                            // A failed rule write logs the product and leaves the UF loop; qtd
                            // stays below 1, so the status is not advanced and the remaining UF
                            // rows are skipped for this run.
                            if (qtd < 1)
                            {
                                DB_Util.gravalog("Erro ao atulizar Alicotas ncm, produto: " + imposto.codigo);
                                break;
                            }

                            // Makes sure the final ICMS rate exists in tslc003_ali, because the
                            // product update below resolves seq003ali by this rate.
                            if (DB_Util.ExecuteScalar<int>(
                                        "SELECT SEQ003ALI FROM tslc003_ali WHERE ALIQ = @aliq",
                                        delegate (MySqlParameterCollection p)
                                        {
                                            p.Add("@aliq", MySqlDbType.Decimal).Value = imposto_uf.aliqicms;
                                        }
                                    ) == 0)
                            {
                                DB_Util.ExecuteNonQuery(
                                @"INSERT INTO tslc003_ali (ALIQ) VALUES (@aliq)",
                                delegate (MySqlParameterCollection p)
                                {
                                    p.Add("@aliq", MySqlDbType.Decimal).Value = imposto_uf.aliqicms;
                                });
                            }

                            // Only the company's own UF writes ICMS fields onto the product; other
                            // UFs only fill tslc037b.
                            if (imposto_uf.uf.Trim().ToUpper() == uf)
                            {

                                // Both branches run the same statement; they differ only in
                                // passing the CSOSN or the CST as the code to resolve into cst.
                                if (empresa.regtribimd == "S")
                                {
                                    sql_seq037 =
                                @"
                                UPDATE tslc003
                                SET
                                    aliicms = @aliicms,
                                    reducao = @reducao,
                                    cfnc    = @cfnc,
                                    cst     = (
                                        SELECT seq
                                        FROM tslc036
                                        WHERE codigo = @codigoCst
                                           OR descricao = @codigoCst
                                        LIMIT 1
                                    ),
                                    cfop = (
                                        SELECT seq
                                        FROM tslc006
                                        WHERE cfop = @cfop
                                        LIMIT 1
                                    ),
                                    seq003ali = (SELECT SEQ003ALI FROM tslc003_ali WHERE ALIQ = @aliicms LIMIT 1),
                                    cbenef = @cbenef
                                WHERE
                                codigo = @codigo";

                                    qtd = DB_Util.ExecuteNonQuery(sql_seq037,
                                    delegate (MySqlParameterCollection p)
                                    {
                                        p.Add("@aliicms", MySqlDbType.Decimal).Value = imposto_uf.aliqicms;
                                        p.Add("@reducao", MySqlDbType.Decimal).Value = imposto_uf.reducaobcicms;
                                        p.Add("@cfnc", MySqlDbType.Int32).Value = seq_ncm;
                                        p.Add("@codigoCst", MySqlDbType.VarChar).Value = imposto_uf.csosn;
                                        p.Add("@cfop", MySqlDbType.VarChar).Value = imposto_uf.cfopVenda;
                                        // imposto_uf.codprod equals imposto.codprod here, because
                                        // the UF rows were read by that product code.
                                        p.Add("@codigo", MySqlDbType.Int32).Value = imposto_uf.codprod;
                                        p.Add("@cbenef", MySqlDbType.VarChar).Value = imposto_uf.codBenef;
                                    });
                                }
                                else
                                {
                                    sql_seq037 =
                                @"
                            UPDATE tslc003
                            SET
                                aliicms = @aliicms,
                                reducao = @reducao,
                                cfnc    = @cfnc,
                                cst     = (
                                    SELECT seq
                                    FROM tslc036
                                    WHERE codigo = @codigoCst
                                       OR descricao = @codigoCst
                                    LIMIT 1
                                ),
                                cfop = (
                                    SELECT seq
                                    FROM tslc006
                                    WHERE cfop = @cfop
                                    LIMIT 1
                                ),
                                seq003ali = (SELECT SEQ003ALI FROM tslc003_ali WHERE ALIQ = @aliicms LIMIT 1),
                                cbenef = @cbenef
                            WHERE
                                codigo = @codigo";

                                    qtd = DB_Util.ExecuteNonQuery(sql_seq037,
                                    delegate (MySqlParameterCollection p)
                                    {
                                        p.Add("@aliicms", MySqlDbType.Decimal).Value = imposto_uf.aliqicms;
                                        p.Add("@reducao", MySqlDbType.Decimal).Value = imposto_uf.reducaobcicms;
                                        p.Add("@cfnc", MySqlDbType.Int32).Value = seq_ncm;
                                        p.Add("@codigoCst", MySqlDbType.VarChar).Value = imposto_uf.cst;
                                        p.Add("@cfop", MySqlDbType.VarChar).Value = imposto_uf.cfopVenda;
                                        p.Add("@codigo", MySqlDbType.Int32).Value = imposto_uf.codprod;
                                        p.Add("@cbenef", MySqlDbType.VarChar).Value = imposto_uf.codBenef;
                                    });
                                }
                            }
                            
                            // For non-local UFs qtd still holds the tslc037b result already
                            // checked above, so this test in effect catches a failed product
                            // update for the local UF.
                            if (qtd < 1)
                            {
                                DB_Util.gravalog("Erro ao atulizar Alicotas produto: " + imposto.codigo);
                                break;
                            }
                        }

                        // qtd is the result of the last write in the loop; a product with no UF
                        // rows keeps the tslc003 update result and is still moved on.
                        if (qtd > 0)
                        {
                            // The status = 2 condition moves only rows still waiting, so a row
                            // changed elsewhere meanwhile is left alone.
                            qtd = DB_Util.ExecuteNonQuery(
                            "update tslimendes set status = 3 where status = 2 and codprod = @codprod", 
                            delegate (MySqlParameterCollection p)
                            {                            
                                p.Add("@codprod", MySqlDbType.Int32).Value = imposto.codprod;  
                            });
                            // A failed status change is logged and counted; continue skips the
                            // increment at the end of the loop, so the product is counted once.
                            if (qtd < 1)
                            {
                                DB_Util.gravalog("Erro ao atulizar status, produto: " + imposto.codigo);
                                contador++;
                                continue;
                            }

                            // contador + 1 is the position of this product, e.g. the third of ten
                            // logs "3/10".
                            DB_Util.gravalog("Produto: " + imposto.codigo + " atualizado " + (contador + 1).ToString() + "/" + imposto_itens.Count.ToString());
                        }
                    }
                    // Counts every product reached, including ones that failed, so progress
                    // numbers keep their place.
                    contador++;
                }
                DB_Util.gravalog("Atualização concluida");
            }
            catch (Exception ex)
            {
                // The short message goes to the DB_Util log and the full stack trace to Log; the
                // exception is not rethrown, so callers see a normal return.
                DB_Util.gravalog("Erro ao atualizar produtos: " + ex.Message);
                Log.GravarLog("ERRO: " + ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Inserts a row for each UF code in the list below for the given rule keys, but only when
        /// no row with those keys exists at all; if even one UF row exists nothing is added, and
        /// missing UFs are left to the caller's insert path.
        /// </summary>
        static void verifica037b(int seq037, int seq039, int seq037d)
        {
            // Rows are read as plain objects because only their count is used.
            var itens = DB_Util.QueryAuto<object>("SELECT * FROM Tslc037b WHERE SEQ037 = @seq037 AND SEQ039 = @seq039 AND SEQ037D = @seq037d",
                delegate (MySqlParameterCollection p)
                {
                    p.Add("@seq037", MySqlDbType.Int32).Value = seq037;
                    p.Add("@seq039", MySqlDbType.Int32).Value = seq039;
                    p.Add("@seq037d", MySqlDbType.Int32).Value = seq037d;
                });


            if (itens.Count == 0)
            {
                // One statement inserts 27 rows, one per UF code, with only the keys and UF set
                // and every other column left to its table default.
                DB_Util.ExecuteNonQuery(@"INSERT INTO Tslc037b (SEQ037,SEQ039,SEQ037D,UF) VALUES 
                        (@seq037,@seq039,@seq037d,'AC'),
						(@seq037,@seq039,@seq037d,'AL'),
						(@seq037,@seq039,@seq037d,'AM'),
						(@seq037,@seq039,@seq037d,'AP'),
						(@seq037,@seq039,@seq037d,'BA'),
						(@seq037,@seq039,@seq037d,'CE'),
						(@seq037,@seq039,@seq037d,'DF'),
						(@seq037,@seq039,@seq037d,'ES'),
						(@seq037,@seq039,@seq037d,'GO'),
						(@seq037,@seq039,@seq037d,'MA'),
						(@seq037,@seq039,@seq037d,'MG'),
						(@seq037,@seq039,@seq037d,'MS'),
						(@seq037,@seq039,@seq037d,'MT'),
						(@seq037,@seq039,@seq037d,'PA'),
						(@seq037,@seq039,@seq037d,'PB'),
						(@seq037,@seq039,@seq037d,'PE'),
						(@seq037,@seq039,@seq037d,'PI'),
						(@seq037,@seq039,@seq037d,'PR'),
						(@seq037,@seq039,@seq037d,'RJ'),
						(@seq037,@seq039,@seq037d,'RN'),
						(@seq037,@seq039,@seq037d,'RO'),
						(@seq037,@seq039,@seq037d,'RR'),
						(@seq037,@seq039,@seq037d,'RS'),
						(@seq037,@seq039,@seq037d,'SC'),
						(@seq037,@seq039,@seq037d,'SE'),
						(@seq037,@seq039,@seq037d,'SP'),
						(@seq037,@seq039,@seq037d,'TO') ",
                        delegate (MySqlParameterCollection p)
                        {
                            p.Add("@seq037", MySqlDbType.Int32).Value = seq037;
                            p.Add("@seq039", MySqlDbType.Int32).Value = seq039;
                            p.Add("@seq037d", MySqlDbType.Int32).Value = seq037d;
                        });
            }
        }
    }
}
