/*
 * Reply shape pairing a cabecalho (CNPJ, UF, produtosRetornados count, mensagem) with a produto
 * list. Its date fields dtultcons and dtrev are plain strings, so nothing here parses them.
 */
using System.Collections.Generic;

namespace SincronizadorImendes.DTO
{
    public class Cabecalho
    {
        public string CNPJ { get; set; }
        public string UF { get; set; }
        public int produtosRetornados { get; set; }
        public string mensagem { get; set; }
    }

    public class Produto
    {
        public string codigo { get; set; }
        public string dtultcons { get; set; }
        public string dtrev { get; set; }
    }

    public class AltRetorno_DTO
    {
        public Cabecalho cabecalho { get; set; }
        public List<Produto> produto { get; set; }
    }
}
