/*
 * Spells an amount of money in Brazilian Portuguese. ComPrefixo puts the formatted value before
 * the words in parentheses. Extenso splits the amount into whole reais and cents. Inteiro cuts
 * each part into three-digit groups and adds scale words. Centena spells a single group from the
 * word tables.
 */
namespace BravoDex.Core.Models;

/// <summary>Valor em reais escrito por extenso, em português.</summary>
public static class ValorPorExtenso
{
    private static readonly string[] Unidades =
    {
        "zero", "um", "dois", "três", "quatro", "cinco", "seis", "sete", "oito", "nove", "dez",
        "onze", "doze", "treze", "quatorze", "quinze", "dezesseis", "dezessete", "dezoito", "dezenove",
    };
    private static readonly string[] Dezenas =
        { "", "", "vinte", "trinta", "quarenta", "cinquenta", "sessenta", "setenta", "oitenta", "noventa" };
    private static readonly string[] Centenas =
        { "", "cento", "duzentos", "trezentos", "quatrocentos", "quinhentos", "seiscentos", "setecentos", "oitocentos", "novecentos" };
    private static readonly (string Singular, string Plural)[] Escalas =
        { ("", ""), ("mil", "mil"), ("milhão", "milhões"), ("bilhão", "bilhões") };

    /// <summary>"R$ 1.250,50 (mil duzentos e cinquenta reais e cinquenta centavos)".</summary>
    public static string ComPrefixo(double valor) =>
        $"{Formatadores.MoedaRs(valor)} ({Extenso(valor)})";

    private static string Extenso(double valor)
    {
        // Works in whole cents from the absolute value, so -12.5 is spelled like 12.5 while the
        // prefix keeps the sign; half cents round away from zero.
        var centavosTotal = (long)Math.Round(Math.Abs(valor) * 100, MidpointRounding.AwayFromZero);
        long reais = centavosTotal / 100, centavos = centavosTotal % 100;
        if (reais == 0 && centavos == 0) return "zero reais";

        var partes = new List<string>();
        if (reais > 0)
        {
            // "um milhão de reais", mas "um milhão e cem reais".
            var deReais = reais >= 1_000_000 && reais % 1_000_000 == 0 ? " de" : "";
            partes.Add(Inteiro(reais) + deReais + (reais == 1 ? " real" : " reais"));
        }
        if (centavos > 0) partes.Add(Inteiro(centavos) + (centavos == 1 ? " centavo" : " centavos"));
        return string.Join(" e ", partes);
    }

    /// <summary>Número inteiro por extenso, em grupos de três dígitos (mil, milhão, bilhão).</summary>
    private static string Inteiro(long n)
    {
        var grupos = new List<int>();
        // Lowest group comes first: 1_250 gives [250, 1]. Escalas only goes up to billions, so a
        // trillion reais or more makes the lookup below index past the table and throw.
        for (; n > 0; n /= 1000) grupos.Add((int)(n % 1000));

        var ultimo = grupos.FindIndex(g => g != 0);
        var textos = new List<string>();
        for (var i = grupos.Count - 1; i >= 0; i--)
        {
            var g = grupos[i];
            if (g == 0) continue;
            // A single thousand is plain "mil", not "um mil", while 2000 gives "dois mil". Group 0
            // takes no scale word, and higher groups pick the singular only when the group is 1:
            // "um milhão", but "dois milhões".
            string texto = i == 1 && g == 1 ? "mil"
                : i == 0 ? Centena(g)
                : Centena(g) + " " + (g == 1 ? Escalas[i].Singular : Escalas[i].Plural);
            // O último grupo leva "e" quando é menor que cem ou centena redonda: "mil e cinquenta", "mil e duzentos".
            var ligaComE = textos.Count > 0 && i == ultimo && (g < 100 || g % 100 == 0);
            // 1250 gives groups [250, 1], so "mil" comes first, then "duzentos e cinquenta". That
            // group is neither below 100 nor a round hundred, so no joining "e" is added, giving
            // "mil duzentos e cinquenta".
            textos.Add((ligaComE ? "e " : "") + texto);
        }
        return string.Join(" ", textos);
    }

    private static string Centena(int n)
    {
        if (n == 100) return "cem";
        var partes = new List<string>();
        if (n >= 100) partes.Add(Centenas[n / 100]);
        var resto = n % 100;
        // From 20 to 99 the number splits into tens and units: 45 gives "quarenta" and "cinco",
        // joined as "quarenta e cinco". 1 to 19 come whole from Unidades, and 101 gives "cento e
        // um".
        if (resto >= 20)
        {
            partes.Add(Dezenas[resto / 10]);
            if (resto % 10 > 0) partes.Add(Unidades[resto % 10]);
        }
        else if (resto > 0) partes.Add(Unidades[resto]);
        return string.Join(" e ", partes);
    }
}
