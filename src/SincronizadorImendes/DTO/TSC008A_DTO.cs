/*
 * Company record with EMPCOD, EMPCNPJ, CNAE, CRT and imd settings; CRT is a string here but an int
 * in the tax request header.
 */
namespace SincronizadorImendes.DTO
{
    public class TSC008A_DTO
    {
        public int EMPCOD { get; set; }
        public string EMPCNPJ { get; set; }
        public string CNAE { get; set; }
        public string CRT { get; set; }

        public string regexpimd { get; set; }
        public string regtribimd { get; set; }
        public string contriimd { get; set; }

        public string EMPNOM { get; set; }
        public string EMPEST { get; set; }
    }
}
