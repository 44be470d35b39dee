using System.Globalization;

namespace BravoDex.Core.Models;

/// <summary>Formatos brasileiros usados nas telas, nos PDFs e no CSV.</summary>
public static class Formatadores
{
    public static readonly CultureInfo PtBr = CultureInfo.GetCultureInfo("pt-BR");

    /// <summary>"2025-12-01" → "01/12/2025"; texto vazio ou que não é data volta como veio.</summary>
    public static string DataBr(string? iso) =>
        DateTime.TryParseExact(iso?.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)
            : iso ?? "";

    /// <summary>1234.5 → "R$ 1.234,50".</summary>
    public static string MoedaRs(double valor) => "R$ " + Moeda(valor);

    /// <summary>1234.5 → "1.234,50".</summary>
    public static string Moeda(double valor) => valor.ToString("#,##0.00", PtBr);

    /// <summary>Até três casas, sem zeros à direita: 2 → "2", 1.5 → "1,5".</summary>
    public static string Quantidade(double q) => q.ToString("#,##0.###", PtBr);

    /// <summary>"66000000" → "66000-000"; outro tamanho volta como veio.</summary>
    public static string Cep(string? cep)
    {
        var d = Digitos(cep);
        return d.Length == 8 ? $"{d[..5]}-{d[5..]}" : cep ?? "";
    }

    /// <summary>11 dígitos → CPF "000.000.000-00"; 14 → CNPJ "00.000.000/0000-00"; outro tamanho volta como veio.</summary>
    public static string CpfCnpj(string? doc)
    {
        var d = Digitos(doc);
        return d.Length switch
        {
            11 => $"{d[..3]}.{d[3..6]}.{d[6..9]}-{d[9..]}",
            14 => $"{d[..2]}.{d[2..5]}.{d[5..8]}/{d[8..12]}-{d[12..]}",
            _ => doc ?? "",
        };
    }

    private static string Digitos(string? s) => new((s ?? "").Where(char.IsDigit).ToArray());
}
