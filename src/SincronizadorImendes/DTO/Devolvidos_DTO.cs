/*
 * Plain record holding Codigo, CodBarras, Descricao and a Motivo text for one item.
 */
namespace SincronizadorImendes.DTO
{
    public class Devolvidos_DTO
    {
        public int Codigo { get; set; }
        public string CodBarras { get; set; }
        public string Descricao { get; set; }
        public string Motivo { get; set; }
    }
}
