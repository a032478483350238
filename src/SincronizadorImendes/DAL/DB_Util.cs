/*
 * Runs MySQL commands for the data layer, opening a fresh connection from Program.config.conexao
 * on each call and disposing it before returning. Callers pass SQL plus an optional callback that
 * fills the command's parameters before the connection opens. QueryAuto maps rows onto new objects
 * by column name, and ExecuteScalar returns one value; both convert values through Converter.
 * SplitList batches lists, and gravalog forwards timestamped text to Program.telap.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SincronizadorImendes.DAL
{
    public static class DB_Util
    {
        public static List<T> QueryAuto<T>(string sql, Action<MySqlParameterCollection> action = null) where T : new()
        {
            List<T> lista = new List<T>();
            using (MySqlConnection conexao = new MySqlConnection(Program.config.conexao))
            using (MySqlCommand cmd = new MySqlCommand(sql, conexao))
            {
                action?.Invoke(cmd.Parameters);
                conexao.Open();
                using (MySqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Each row gets its own new T, so rows never share an object.
                        T item = new T();
                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            // Columns match properties ignoring case, so a CODPROD column fills
                            // codprod; unmatched columns, read-only properties and NULL values are
                            // skipped, leaving the property's default.
                            PropertyInfo prop = typeof(T).GetProperty(dr.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                            if (prop != null && prop.CanWrite && !dr.IsDBNull(i))
                                prop.SetValue(item, Converter(dr.GetValue(i), prop.PropertyType));
                        }
                        lista.Add(item);
                    }
                }
            }
            return lista;
        }

        public static int ExecuteNonQuery(string sql, Action<MySqlParameterCollection> action = null)
        {
            using (MySqlConnection conexao = new MySqlConnection(Program.config.conexao))
            using (MySqlCommand cmd = new MySqlCommand(sql, conexao))
            {
                action?.Invoke(cmd.Parameters);
                conexao.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static T ExecuteScalar<T>(string sql, Action<MySqlParameterCollection> action = null)
        {
            using (MySqlConnection conexao = new MySqlConnection(Program.config.conexao))
            using (MySqlCommand cmd = new MySqlCommand(sql, conexao))
            {
                action?.Invoke(cmd.Parameters);
                conexao.Open();
                object valor = cmd.ExecuteScalar();
                // No rows or a NULL result gives default(T), for example 0 for int or null for
                // string.
                if (valor == null || valor == DBNull.Value)
                    return default(T);
                return (T)Converter(valor, typeof(T));
            }
        }

        public static IEnumerable<List<T>> SplitList<T>(List<T> lista, int tamanho)
        {
            // Batches hold up to tamanho items: 7 items with tamanho 3 yield batches of 3, 3 and
            // 1, and an empty list yields none.
            for (int i = 0; i < lista.Count; i += tamanho)
                yield return lista.Skip(i).Take(tamanho).ToList();
        }

        public static void gravalog(string texto)
        {
            // Nothing is logged while telap is null.
            Program.telap?.gravalog($"{DateTime.Now:dd/MM/yyyy HH:mm:ss} - {texto}");
        }

        private static object Converter(object valor, Type tipo)
        {
            // Nullable targets convert to their underlying type, so an int column fills an int?
            // property; ChangeType throws when a value cannot convert.
            return Convert.ChangeType(valor, Nullable.GetUnderlyingType(tipo) ?? tipo);
        }
    }
}
