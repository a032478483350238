/*
 * STATUS_DTO carries sucesso and mensagem; RETORNO wraps it alongside an ExceptionMessage text.
 */
namespace SincronizadorImendes.DTO
{
    public class STATUS_DTO
    {
        public bool sucesso { get; set; }
        public string mensagem { get; set; }
    }

    public class RETORNO
    {
        public STATUS_DTO ret { get; set; }
        public string ExceptionMessage { get; set; }
    }
}
