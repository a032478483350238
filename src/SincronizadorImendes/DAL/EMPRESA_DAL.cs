/*
 * Loads every row of table tsc008a as TSC008A_DTO objects through DB_Util.QueryAuto's
 * column-to-property mapping.
 */
using SincronizadorImendes.DTO;
using System.Collections.Generic;

namespace SincronizadorImendes.DAL
{
    public static class EMPRESA_DAL
    {
        public static List<TSC008A_DTO> select_empresa()
        {
            return DB_Util.QueryAuto<TSC008A_DTO>("SELECT * FROM tsc008a");
        }
    }
}
