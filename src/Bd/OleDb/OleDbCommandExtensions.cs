using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalrazo.Data.Bd.OleDb
{
    /// <summary>
    ///     Define los métodos de extensión para la clase System.Data.OleDb.OleDbCommand
    /// </summary>
    public static class OleDbCommandExtensions
    {
        /// <summary>
        ///     Convierte los parámetros nombrados(@xxxx) de la sentencia del comando en parametros posicionales(?) Cada vez que encuentra un parámetro nombrado .
        ///     @xxxx en el comando, lo sustituye por un signo de interrogación(?) y también reordena todos los parámetros del comando dejándolos en el orden que
        ///     se han ido sustituyendo.
        /// </summary>
        /// <param name="p_comando"></param>
        public static void ConvertNamedParametersToPositionalParameters(this IDbCommand p_comando)
        {
            // Positional parameters are collected here in the order their '?' markers appear in
            // the text. Repeating a name therefore yields one entry per occurrence.
            var v_nuevosParametros = new List<IDbDataParameter>();

            // The replacement runs before the collection is cleared, because the lambda still
            // looks up the original named parameters. A lone "@" also matches, since \w* can be
            // empty.
            p_comando.CommandText = Regex.Replace(
                p_comando.CommandText,
                @"(@\w*)",
                match =>
                {
                    // Names are compared with "@" prepended to ParameterName, so a parameter must
                    // be stored as "x" to match "@x". The first parameter with that name wins.
                    var parametro =
                        p_comando.Parameters.OfType<IDbDataParameter>().FirstOrDefault(a => "@" + a.ParameterName == match.Groups[1].Value);
                    // A name with no matching parameter is left as it is, with no positional
                    // parameter for it.
                    if (parametro == null)
                    {
                        return match.Value;
                    }
                    // An output or input-output parameter is moved itself, so that the caller's
                    // object receives the value that the command returns.
                    if (parametro.Direction != ParameterDirection.Input)
                    {
                        v_nuevosParametros.Add(parametro);
                        return "?";
                    }
                    var parametroNuevo = p_comando.CreateParameter();
                    // The index comes from the list count before adding. For example, "a=@x or
                    // b=@x" gives @parameter0 and @parameter1, both copied from x.
                    parametroNuevo.ParameterName = "@parameter" + v_nuevosParametros.Count;
                    parametroNuevo.Direction = parametro.Direction;
                    parametroNuevo.DbType = parametro.DbType;
                    parametroNuevo.Size = parametro.Size;
                    parametroNuevo.Scale = parametro.Scale;
                    parametroNuevo.Precision = parametro.Precision;
                    parametroNuevo.Value = parametro.Value;
                    v_nuevosParametros.Add(parametroNuevo);
                    return "?";
                }
                );
            // From here on, the command holds only the positional parameters, in textual order:
            // copies of the input ones, and the output ones themselves.
            p_comando.Parameters.Clear();
            foreach (var v_parametroNuevo in v_nuevosParametros)
            {
                p_comando.Parameters.Add(v_parametroNuevo);
            }
        }
    }
}
