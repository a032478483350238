/*
 * Two request shapes for REMOVEDEVOLVIDOS, each with a nomeServico whose setter discards input.
 * One nests DadosDev_DTO (cnpj plus produto ids); the other takes dados as a ready string.
 */
using System.Collections.Generic;

namespace SincronizadorImendes.DTO
{
    public class RDEVENV_DTO
    {
        public string nomeServico { get => "REMOVEDEVOLVIDOS"; set { } }
        public DadosDev_DTO dados { get; set; }
    }

    public class RDEVENV_JSON_DTO
    {
        public string nomeServico { get => "REMOVEDEVOLVIDOS"; set { } }
        public string dados { get; set; }
    }

    public class RDEV_Produto
    {
        public int id { get; set; }
    }

    public class DadosDev_DTO
    {
        public string cnpj { get; set; }
        public List<RDEV_Produto> produtos { get; set; }
    }

}
