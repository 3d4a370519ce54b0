/*
 * Reversible text encoding: a fixed header prefix followed by the Base64 form of the input's UTF-8
 * bytes.
 */
namespace Smart.ConnectorForLync.Shared
{
    using System;
    using System.Text;

    public class Obfuscator
    {
        private const string SMART_HEADER = "Fabrikam Ink: ";

        public static string Obfuscate(string input)
        {
            try
            {
                return SMART_HEADER + Convert.ToBase64String(Encoding.UTF8.GetBytes(input));
            }
            catch (Exception ex)
            {
                throw new ObfuscationException("Obfuscation failed for input: " + input, ex);
            }
        }

        public static string Deobfuscate(string input)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(input.Substring(SMART_HEADER.Length)));
            }
            catch (Exception ex)
            {
                throw new DeobfuscationException("Deobfuscation failed for input: " + input, ex);
            }
        }
    }
}
