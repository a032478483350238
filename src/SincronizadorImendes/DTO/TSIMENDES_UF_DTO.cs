/*
 * Holds one per-state tax rule for a product, keyed by codprod and uf, with ICMS and ICMS-ST
 * codes, rates and base reductions, purchase and sale CFOPs, and IBS state and municipal fields.
 */
namespace SincronizadorImendes.DTO
{
    public class TSIMENDES_UF_DTO
    {
        public int codprod { get; set; }
        public string uf { get; set; }
        public decimal pICMSPDV { get; set; }
        public string simbPDV { get; set; }
        public string cst { get; set; }
        public string csosn { get; set; }
        public decimal aliqicms { get; set; }
        public decimal reducaobcicms { get; set; }
        public decimal reducaobcicmsst { get; set; }
        public decimal aliqicmsst { get; set; }
        public decimal iva { get; set; }
        public decimal fcp { get; set; }
        public decimal pDifer { get; set; }
        public string antecipado { get; set; }
        public decimal icmsdeson { get; set; }
        /// <summary>
        /// Both CFOPs are int, so a mapped value has to convert to a whole number, or
        /// Convert.ChangeType throws.
        /// </summary>
        public int cfopCompra { get; set; }
        public int cfopVenda { get; set; }
        public string desonerado { get; set; }
        public string cest { get; set; }
        public string codBenef { get; set; }
        public string excecao { get; set; }
        public int codregra { get; set; }
        public decimal ibsUf { get; set; }
        public decimal ibsMun { get; set; }
        public decimal redLiqIbs { get; set; }
        public decimal redBcIbs { get; set; }
    }
}
