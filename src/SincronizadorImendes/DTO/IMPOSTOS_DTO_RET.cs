/*
 * Reply shape holding a cabecalho with echoed company fields, counters and a mensagem, plus a list
 * of grupo entries. Each grupo ties an ncm and cest to group-level piscofins, ipi and cbs blocks,
 * a list of regra entries per uf, and a produto list of plain strings. Ibs data sits inside each
 * regra, not on the grupo. Every class here is a property bag with no logic.
 */
using System.Collections.Generic;

namespace SincronizadorImendes.DTO
{
    public class IMPOSTOS_DTO_RET
    {
        #region Classes Internals
        #region Cabecalho
        /// <summary>
        /// Unlike the request header, codFaixa and amb arrive here as int, while dthr,
        /// aces_primeiro and aces_expirar stay strings with no date parsing.
        /// </summary>
        public class Cabecalho
        {
            public string cnpj { get; set; }
            public int crt { get; set; }
            public string cnae { get; set; }
            public int codFaixa { get; set; }
            public int amb { get; set; }
            public string dthr { get; set; }
            public int prodEnv { get; set; }
            public int prodRet { get; set; }
            public string transacao { get; set; }
            public string mensagem { get; set; }
            public string aces_primeiro { get; set; }
            public string aces_expirar { get; set; }
        }
        #endregion Cabecalho
        #region Grupo
        /// <summary>
        /// Rates such as aliqPIS and aliqCOFINS are decimal, keeping exact decimal values rather
        /// than binary floating point.
        /// </summary>
        public class Piscofins
        {
            public string cstEnt { get; set; }
            public string cstSai { get; set; }
            public decimal aliqPIS { get; set; }
            public decimal aliqCOFINS { get; set; }
            public string nri { get; set; }

        }

        /// <summary>
        /// Like Piscofins, cstEnt and cstSai are strings, so codes keep any leading zeros; codenq
        /// and ex are text as well.
        /// </summary>
        public class Ipi
        {
            public string cstEnt { get; set; }
            public string cstSai { get; set; }
            public decimal aliqIPI { get; set; }
            public string codenq { get; set; }
            public string ex { get; set; }

        }

        /// <summary>
        /// Appears once per grupo; dtVigIni and dtVigFin remain strings, while aliquota, reducao
        /// and reducaoBcCBS are decimal.
        /// </summary>
        public class Cbs
        {
            public string cClassTrib { get; set; }
            public string descrcClassTrib { get; set; }
            public string cst { get; set; }
            public string descrCST { get; set; }
            public decimal aliquota { get; set; }
            public decimal reducao { get; set; }
            public decimal reducaoBcCBS { get; set; }
            public string ampLegal { get; set; }
            public string dtVigIni { get; set; }
            public string dtVigFin { get; set; }
        }

        /// <summary>
        /// Differs from Cbs by splitting the rate into ibsUF and ibsMun, and it is reached through
        /// each Regra, so it can differ per uf.
        /// </summary>
        public class Ibs
        {
            public string cClassTrib { get; set; }
            public string descrcClassTrib { get; set; }
            public string cst { get; set; }
            public string descrCST { get; set; }
            public decimal ibsUF { get; set; }
            public decimal ibsMun { get; set; }
            public decimal reducaoaliqIBS { get; set; }
            public decimal reducaoBcIBS { get; set; }
            public string ampLegal { get; set; }
            public string dtVigIni { get; set; }
            public string dtVigFin { get; set; }
        }

        /// <summary>
        /// One rule per uf within a grupo, with the icms rates as decimal, cfopCompra and cfopVenda
        /// as int, and antecipado, desonerado and excecao as strings.
        /// </summary>
        public class Regra
        {
            public int codigo { get; set; }
            public string uf { get; set; }
            public decimal pICMSPDV { get; set; }
            public string simbPDV { get; set; }
            public string cst { get; set; }
            public string csosn { get; set; }
            public string cest { get; set; }
            public decimal aliqicms { get; set; }
            public decimal reducaobcicms { get; set; }
            public decimal reducaobcicmsst { get; set; }
            public decimal aliqicmsst { get; set; }
            public decimal iva { get; set; }
            public decimal fcp { get; set; }
            public string codBenef { get; set; }
            public decimal pDifer { get; set; }
            public string antecipado { get; set; }
            public int cfopCompra { get; set; }
            public int cfopVenda { get; set; }
            public string desonerado { get; set; }
            public string icmsdeson { get; set; }
            public string excecao { get; set; }
            public Ibs ibs {  get; set; }
        }

        
        /// <summary>
        /// codigo here is a string while Regra.codigo is an int, and produto holds plain strings
        /// rather than objects.
        /// </summary>
        public class Grupo
        {
            public string codigo { get; set; }
            public string ncm { get; set; }
            public string cest { get; set; }
            public string lista { get; set; }
            public string tipo { get; set; }
            public Piscofins piscofins { get; set; }
            public Ipi ipi { get; set; }
            public Cbs cbs { get; set; }
            public string codanp { get; set; }
            public List<Regra> regra { get; set; }
            public List<string> produto { get; set; }
        }
        #endregion Grupo
        #endregion Classes Internal

        public Cabecalho cabecalho { get; set; }
        public List<Grupo> grupo { get; set; }
    }
}
