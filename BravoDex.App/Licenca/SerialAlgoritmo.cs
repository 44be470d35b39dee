/*
 * Derives the installation code from a machine id, generates the serial that unlocks that code,
 * and checks typed serials. The code is a SHA-256 of the id, written as 12 Base32 characters in
 * groups of 4. The serial is an HMAC-SHA256 of the normalized code, written as 20 characters in
 * groups of 5. Validation regenerates the expected serial and compares normalized forms, so case,
 * dashes and spaces in the input don't matter.
 */
using System.Security.Cryptography;
using System.Text;

namespace BravoDex.App.Licenca;

/// <summary>
/// Monta o código de instalação, gera o serial correspondente
/// e checa o serial que o cliente digita.
/// </summary>
public static class SerialAlgoritmo
{
    private static readonly byte[] Segredo =
        Encoding.UTF8.GetBytes("SEGREDO_SERIAL_PLACEHOLDER");

    /// <summary>
    /// 32 symbols with I, O, 0 and 1 left out.
    /// </summary>
    private const string Base32Chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

    /// <summary>
    /// Example: "ab-cd 12" becomes "ABCD12".
    /// </summary>
    public static string NormalizarCodigo(string s)
    {
        if (string.IsNullOrEmpty(s)) return "";
        var sb = new StringBuilder();
        foreach (var ch in s.ToUpperInvariant())
            if (char.IsLetterOrDigit(ch)) sb.Append(ch);
        return sb.ToString();
    }

    /// <summary>
    /// Takes 5 bits at a time, most significant first, and stops at qtdChars. The 32-byte hashes
    /// give up to 51 characters, so the 12 and 20 requested come entirely from hash bits; padding
    /// with 'A' only applies to shorter input.
    /// </summary>
    private static string Base32(byte[] data, int qtdChars)
    {
        var sb = new StringBuilder();
        int buffer = 0, bitsNoBuffer = 0;
        foreach (var b in data)
        {
            buffer = (buffer << 8) | b;
            bitsNoBuffer += 8;
            while (bitsNoBuffer >= 5)
            {
                bitsNoBuffer -= 5;
                sb.Append(Base32Chars[(buffer >> bitsNoBuffer) & 31]);
                if (sb.Length >= qtdChars) return sb.ToString();
            }
        }
        while (sb.Length < qtdChars) sb.Append(Base32Chars[0]);
        return sb.ToString();
    }

    /// <summary>
    /// Example: 12 characters with tam 4 give XXXX-XXXX-XXXX.
    /// </summary>
    private static string Agrupar(string s, int tam)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            if (i > 0 && i % tam == 0) sb.Append('-');
            sb.Append(s[i]);
        }
        return sb.ToString();
    }

    public static string GerarCodigoInstalacao(string idMaquina)
    {
        using var sha = SHA256.Create();
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes("INST|" + idMaquina));
        return Agrupar(Base32(hash, 12), 4);
    }

    public static string GerarSerial(string codigoInstalacao)
    {
        // Normalizing first means a dashed or a plain code yields the same serial.
        var instalacao = NormalizarCodigo(codigoInstalacao);
        using var hmac = new HMACSHA256(Segredo);
        var serial = hmac.ComputeHash(Encoding.UTF8.GetBytes("SERIAL|" + instalacao));
        return Agrupar(Base32(serial, 20), 5);
    }

    public static bool ValidarSerial(string codigoInstalacao, string serialDigitado)
    {
        var esperado = NormalizarCodigo(GerarSerial(codigoInstalacao));
        var digitado = NormalizarCodigo(serialDigitado);
        // Different lengths fail at once. Otherwise every character pair is XORed and ORed
        // together, so all characters are checked before the answer is given.
        if (esperado.Length == 0 || esperado.Length != digitado.Length) return false;
        int dif = 0;
        for (int i = 0; i < esperado.Length; i++)
            dif |= esperado[i] ^ digitado[i];
        return dif == 0;
    }
}
