/*
 * Request body for the ALTERADOS service; LIMITE is fixed at "0", so dados always yields CNPJ|UF,
 * for example 123|SP.
 */
namespace SincronizadorImendes.DTO
{
    public class AltEnvio_DTO
    {
        public string nomeServico { get => "ALTERADOS"; set { } }
        public string dados
        {
            get
            {
                if (LIMITE != "0")
                    return $"{CNPJ}|{UF}|{LIMITE}";
                else
                    return $"{CNPJ}|{UF}";
            }
            set { }
        }
        public string CNPJ { get; set; }
        public string UF { get; set; }
        public string LIMITE { get => "0"; set { } }
    }
}
