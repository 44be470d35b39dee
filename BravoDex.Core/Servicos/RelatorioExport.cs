using System.IO;
using System.Text;
using BravoDex.Core.Models;

namespace BravoDex.Core.Servicos;

/// <summary>Exporta a lista de Faturas/NFL (já com filtros aplicados) para CSV (UTF-8).</summary>
public static class RelatorioExport
{
    /// <summary>Escreve as faturas como CSV com BOM UTF-8 e separador ponto-e-vírgula (padrão BR do Excel) — uma linha de cabeçalho e uma por fatura, aspas duplicadas como verdadeiro escape RFC 4180 e um TOTAL ao final.</summary>
    public static void ExportarCsv(IReadOnlyList<Data.FaturaResumo> faturas, string caminho)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Numero;Emissao;Emitente;Cliente;Obra;Valor;Situacao");
        foreach (var f in faturas)
            sb.AppendLine(string.Join(";", Csv(f.Numero), Csv(f.DataEmissaoBr), Csv(f.EmitenteNome), Csv(f.DestNome), Csv(f.Obra), f.ValorTotal.ToString("0.00", Formatadores.PtBr), Csv(f.Situacao)));
        var total = faturas.Sum(x => x.ValorTotal);
        // Empty fields keep the total under the Valor column; an empty list writes a TOTAL of
        // 0,00.
        sb.AppendLine($";;;;TOTAL;{total.ToString("0.00", Formatadores.PtBr)};");
        File.WriteAllText(caminho, sb.ToString(), new UTF8Encoding(true)); // UTF-8 com BOM (Excel abre com acento certo)
    }

    /// <summary>
    /// Null becomes an empty quoted field; inner quotes are doubled, so a"b is written as "a""b".
    /// </summary>
    private static string Csv(string? s) => "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";
}
