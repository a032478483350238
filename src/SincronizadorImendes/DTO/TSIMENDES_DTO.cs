/*
 * Holds one product's tax record keyed by codprod, with classification codes such as ncm and cest,
 * PIS, COFINS and IPI situation codes and rates, and CBS fields. When it is filled by
 * DB_Util.QueryAuto, properties take values from same-named columns ignoring case.
 */
namespace SincronizadorImendes.DTO
{
    public class TSIMENDES_DTO
    {
        public int codprod { get; set; }
        public string codigo { get; set; }
        public int status { get; set; }
        public int codIMendes { get; set; }
        public int tipoCodigo { get; set; }
        public string codigogp { get; set; }
        public string ncm { get; set; }
        public string cest { get; set; }
        public string lista { get; set; }
        public string tipo { get; set; }
        public string codANP { get; set; }
        public string cstEntPis { get; set; }
        public string cstSaiPis { get; set; }
        /// <summary>
        /// Decimal and int properties stay 0 when their column is NULL or missing, while string
        /// properties stay null.
        /// </summary>
        public decimal aliqPis { get; set; }
        public decimal aliqCofins { get; set; }
        public string nri { get; set; }
        public string cstEntIpi { get; set; }
        public string cstSaiIpi { get; set; }
        public decimal aliqipi { get; set; }
        public string codenq { get; set; }
        public string ex { get; set; }
        public string dt { get; set; }
        public string msg { get; set; }
        public string cClassTrib { get; set; }
        public string cstCbs { get; set; }
        public decimal aliqCbs { get; set; }
        public decimal redCbs { get; set; }
        public decimal redBcCbs { get; set; }
        public string descCstCbs { get; set; }
    }
}
