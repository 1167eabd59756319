using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalrazo.Data.Bd.OracleClient
{
    public static class OleDbCommandExtensions
    {
        /// <summary>
        /// Every match of @ followed by word characters that names a parameter becomes ?; a token
        /// that names no parameter is left as it is.
        /// </summary>
        public static void ConvertNamedParametersToPositionalParameters(this IDbCommand command)
        {
            var newParameters = new System.Collections.Generic.List<IDbDataParameter>(); // To keep track of new parameters

            // Replace the named parameters with positional parameters
            command.CommandText = Regex.Replace(
                command.CommandText,
                @"(@\w*)",
                match =>
                {
                    // Find the original parameter in the command parameters collection
                    IDbDataParameter originalParameter = command.Parameters.OfType<IDbDataParameter>().FirstOrDefault(a => "@" + a.ParameterName == match.Groups[1].Value);

                    // A token that names no parameter stays in the text
                    if (originalParameter == null)
                        return match.Value;

                    // An output or input-output parameter is moved itself, so the caller's object receives its value
                    if (originalParameter.Direction != ParameterDirection.Input)
                        newParameters.Add(originalParameter);
                    // Otherwise create a new positional parameter for it
                    else
                    {
                        // The count is read before the add, so the first copy is @parameter0, then
                        // @parameter1.
                        int parameterIndex = newParameters.Count;
                        // A fresh copy is made for each use, so a name used twice yields two
                        // positional parameters with the same value.
                        IDbDataParameter newParameter = command.CreateParameter();
                        newParameter.ParameterName = "@parameter" + parameterIndex;
                        newParameter.Direction = originalParameter.Direction;
                        newParameter.DbType = originalParameter.DbType;
                        newParameter.Size = originalParameter.Size;
                        newParameter.Scale = originalParameter.Scale;
                        newParameter.Precision = originalParameter.Precision;
                        newParameter.Value = originalParameter.Value;
                        newParameters.Add(newParameter);
                    }

                    // Return the positional parameter symbol (?) as the replacement for the named parameter
                    return "?";
                });

            // Clear the original parameters and add the positional parameters
            command.Parameters.Clear();
            // Positional binding follows collection order, so copies must be added in the order
            // they appear in the text.
            foreach (IDbDataParameter p in newParameters)
                command.Parameters.Add(p);
        }
    }
}
