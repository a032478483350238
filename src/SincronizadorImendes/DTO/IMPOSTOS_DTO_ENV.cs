/*
 * Request body made of a cabecalho, a uf list and produto entries, where several properties
 * compute their values instead of storing them. Cabecalho strips punctuation from cnae, derives
 * codFaixa from regimeTrib and pins amb to 2. Produto parses codigo into a long and derives
 * tipoCodigo from an EAN-13 check-digit test on that number: 0 when the check passes, 1 otherwise.
 */
using System.Collections.Generic;

namespace SincronizadorImendes.DTO
{
    public class IMPOSTOS_DTO_ENV
    {
        public class Cabecalho
        {
            private string _cnae;

            public string cnpj { get; set; }
            public string cnae
            {
                get => _cnae;
                // Dots and dashes are removed on assignment, so 12.34-5 is stored as 12345;
                // assigning null throws.
                set { _cnae = value.Replace(".", "").Replace("-", ""); }
            }
            public int crt { get; set; }
            public string regimeEspecial { get; set; }
            public string codFaixa
            {
                // The setter discards input and the value follows regimeTrib: R gives 99, P gives
                // 98, and anything else, null included, gives 0.
                get => regimeTrib switch
                {
                    "R" => "99", // REGIME SIMPLES DE TRIBUTAÇÃO
                    "P" => "98", // LUCRO PRESUMIDO
                    _ => "0", // VAZIO
                };
                set { }
            }
            public string regimeTrib { get; set; }
            public int contribuinte { get; set; }
            public int amb { get => 2; set { } }
        }

        public class Produto
        {
            private long _codigo;
            private string _descricao;
            private string _refeicao;
            private int? _tipoCodigo;

            private static bool Ean13Valido(long codigoNumero)
            {
                string codigo = codigoNumero.ToString();
                if (codigo.Length != 13)
                    return false;

                // Soma dos ímpares e pares
                int soma = 0;
                for (int r = 0; r < 12; r++)
                {
                    int digito = codigo[r] - '0';
                    if (r % 2 == 0)
                        soma += digito;      // ímpar
                    else
                        soma += digito * 3;  // par
                }

                // Dígito calculado
                int resto = soma % 10;
                // Example 4006381333931: weights 1 and 3 over the first twelve digits sum to 89,
                // remainder 9, so the check digit is 1 and the code passes.
                int digitoCalculado = resto == 0 ? 0 : 10 - resto;

                // Último dígito real
                int digitoReal = codigo[12] - '0';

                return digitoCalculado == digitoReal;
            }

            public int codprod { get; set; }
            public string codigo
            {
                get => _codigo.ToString();
                // long.Parse rejects empty or non-numeric text, and the getter drops leading
                // zeros, so 0123 reads back as 123 and a 13-digit code with a leading zero fails
                // the EAN-13 length test.
                set => _codigo = long.Parse(value);
            }
            public string descricao
            {
                get => _descricao;
                set => _descricao = value;
            }
            public string refeicao
            {
                get
                {
                    if (_refeicao.Trim() == "")
                        return "N";
                    return _refeicao;
                }
                set => _refeicao = value;
            }
            public int? tipoCodigo
            {
                get
                {
                    int val = 1;

                    if (Ean13Valido(_codigo))
                        val = 0;

                    return val;
                }
                set => _tipoCodigo = value;
            }
        }

        public Cabecalho cabecalho { get; set; }
        public List<string> uf { get; set; }
        public List<Produto> produto { get; set; }
    }
}
