/*
 * Builds a read-only billing report as a PDF from a list of invoice summaries, using QuestPDF.
 * Salvar is the entry point. Montar computes the grand total and the client and work-site
 * groupings once, then lays out A4 pages: a header with the issuer, the period, the invoice count
 * and the total; a detail table of every invoice; and two summary tables. The private helpers
 * share the colour fields and the Cab/Cel cell styles.
 */
using BravoDex.Core.Data;
using BravoDex.Core.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BravoDex.Core.Pdf;

public static class RelatorioPdf
{
    /// <summary>
    /// Accent colour used for the header border, the report title, the grand total and the section
    /// titles.
    /// </summary>
    private static readonly Color Primaria = Color.FromHex("#2563EB");
    private static readonly string Cinza = Colors.Grey.Darken2;
    /// <summary>
    /// Static flag so that QuestPDF's licence setting is assigned only on the first Montar call in
    /// the process.
    /// </summary>
    private static bool _licenca;

    /// <summary>Gera o relatório de faturamento do período (somente leitura).</summary>
    public static void Salvar(IReadOnlyList<FaturaResumo> faturas, string emitenteNome,
        string periodo, DateTime geradoEm, string caminho)
    {
        Montar(faturas, emitenteNome, periodo, geradoEm).GeneratePdf(caminho);
    }

    private static IDocument Montar(IReadOnlyList<FaturaResumo> faturas,
        string emitenteNome, string periodo, DateTime geradoEm)
    {
        if (!_licenca) { Settings.License = LicenseType.Community; _licenca = true; }

        // Computed once and reused in the header and in the table's TOTAL row, so both always show
        // the same figure. An empty list gives 0.
        var totalGeral = faturas.Sum(f => f.ValorTotal);
        // Blank or whitespace-only client names merge under one "(sem cliente)" label. Otherwise
        // names are grouped by exact string match, so different casing gives separate groups.
        // Example: A 100, A 50, "" 80 gives (A, 2, 150) then ((sem cliente), 1, 80), ordered by
        // descending total.
        var porCliente = faturas.GroupBy(f => string.IsNullOrWhiteSpace(f.DestNome) ? "(sem cliente)" : f.DestNome)
            .Select(g => (nome: g.Key, qtd: g.Count(), total: g.Sum(x => x.ValorTotal)))
            .OrderByDescending(x => x.total).ToList();
        // Same grouping as porCliente but keyed by Obra. Blank values fall under "(sem obra)".
        var porObra = faturas.GroupBy(f => string.IsNullOrWhiteSpace(f.Obra) ? "(sem obra)" : f.Obra)
            .Select(g => (nome: g.Key, qtd: g.Count(), total: g.Sum(x => x.ValorTotal)))
            .OrderByDescending(x => x.total).ToList();

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(24);
                page.DefaultTextStyle(t => t.FontSize(8.5f).FontColor(Colors.Black)
                    .FontFamily(new[] { "Segoe UI", "Arial" }));

                // The header is repeated on every page, so the count and total stay visible when
                // the invoice table spans several pages.
                page.Header().Element(h => Cabecalho(h, emitenteNome, periodo, geradoEm,
                    faturas.Count, totalGeral));

                page.Content().PaddingTop(8).Column(col =>
                {
                    col.Item().Element(x => TituloSecao(x, "FATURAS DO PERÍODO"));
                    col.Item().Element(x => TabelaFaturas(x, faturas, totalGeral));
                    col.Item().PaddingTop(10).Element(x => TituloSecao(x, "RESUMO POR CLIENTE"));
                    col.Item().Element(x => TabelaResumo(x, porCliente));
                    col.Item().PaddingTop(10).Element(x => TituloSecao(x, "RESUMO POR OBRA"));
                    col.Item().Element(x => TabelaResumo(x, porObra));
                });

                // Footer shows "Página n / total", using QuestPDF's page placeholders resolved at
                // render time.
                page.Footer().AlignRight().Text(t =>
                {
                    t.Span("Empresa Modelo — relatório gerencial (sem valor fiscal)   •   Página ")
                        .FontSize(7).FontColor(Cinza);
                    t.CurrentPageNumber().FontSize(7).FontColor(Cinza);
                    t.Span(" / ").FontSize(7).FontColor(Cinza);
                    t.TotalPages().FontSize(7).FontColor(Cinza);
                });
            });
        });
    }

    private static void Cabecalho(IContainer c, string emitente, string periodo,
        DateTime geradoEm, int qtd, double total)
    {
        // The left column takes the remaining width. The right block is fixed at 180 points to
        // hold the large total.
        c.BorderBottom(1.5f).BorderColor(Primaria).PaddingBottom(6).Row(r =>
        {
            r.RelativeItem().Column(col =>
            {
                col.Item().Text("Relatório de Faturamento").Bold().FontSize(16).FontColor(Primaria);
                col.Item().Text("Locação — documento de controle (não fiscal)")
                    .FontSize(8).FontColor(Cinza);
                col.Item().PaddingTop(4).Text($"Emitente: {emitente}").FontSize(9);
                col.Item().Text($"Período: {periodo}").FontSize(9);
                col.Item().Text($"Gerado em: {geradoEm:dd/MM/yyyy HH:mm}").FontSize(8).FontColor(Cinza);
            });
            r.ConstantItem(180).AlignRight().Column(col =>
            {
                col.Item().AlignRight().Text($"{qtd} fatura(s)").FontSize(9).FontColor(Cinza);
                col.Item().AlignRight().Text("TOTAL DO PERÍODO").FontSize(8).FontColor(Cinza);
                col.Item().AlignRight().Text(Formatadores.MoedaRs(total))
                    .Bold().FontSize(17).FontColor(Primaria);
            });
        });
    }

    private static void TabelaFaturas(IContainer c, IReadOnlyList<FaturaResumo> faturas, double total)
    {
        c.Table(t =>
        {
            // The number, date and value columns have fixed widths. Client and work site split the
            // remaining width in a 3 : 2.4 ratio.
            t.ColumnsDefinition(f =>
            {
                f.ConstantColumn(70);
                f.ConstantColumn(64);
                f.RelativeColumn(3f);
                f.RelativeColumn(2.4f);
                f.ConstantColumn(90);
            });
            t.Header(h =>
            {
                Cab(h.Cell(), "Número");
                Cab(h.Cell(), "Emissão");
                Cab(h.Cell(), "Cliente");
                Cab(h.Cell(), "Obra");
                Cab(h.Cell(), "Valor", direita: true);
            });
            // Cells fill the table row by row in column order, so each iteration must add exactly
            // five cells. Raw DestNome and Obra are shown here, so blank values appear empty
            // rather than with the summary labels.
            foreach (var f in faturas)
            {
                Cel(t.Cell(), f.Numero);
                Cel(t.Cell(), f.DataEmissaoBr);
                Cel(t.Cell(), f.DestNome);
                Cel(t.Cell(), f.Obra);
                Cel(t.Cell(), Formatadores.Moeda(f.ValorTotal), direita: true);
            }
            // The label spans the first four columns, so the fifth cell lands under the Valor
            // column.
            t.Cell().ColumnSpan(4).BorderTop(1).PaddingVertical(3).PaddingHorizontal(4)
                .Text("TOTAL").Bold().FontSize(9);
            t.Cell().BorderTop(1).PaddingVertical(3).PaddingHorizontal(4).AlignRight()
                .Text(Formatadores.MoedaRs(total)).Bold().FontSize(9);
        });
    }

    private static void TabelaResumo(IContainer c, List<(string nome, int qtd, double total)> dados)
    {
        c.Table(t =>
        {
            // Description, quantity and total. Rows arrive already sorted by total from Montar.
            t.ColumnsDefinition(f => { f.RelativeColumn(5); f.ConstantColumn(70); f.ConstantColumn(100); });
            t.Header(h => { Cab(h.Cell(), "Descrição"); Cab(h.Cell(), "Qtd", true); Cab(h.Cell(), "Total", true); });
            foreach (var d in dados)
            {
                Cel(t.Cell(), d.nome);
                Cel(t.Cell(), d.qtd.ToString(), true);
                Cel(t.Cell(), Formatadores.Moeda(d.total), true);
            }
        });
    }

    private static void Cab(IContainer c, string txt, bool direita = false)
    {
        // Header cell style. Azul is a static field set before any method runs, so using it here
        // works even though it is declared at the end of the class.
        var b = c.Background(Azul).Border(0.5f).BorderColor("#B8CCE4")
            .PaddingVertical(3).PaddingHorizontal(4);
        if (direita) b = b.AlignRight();
        b.Text(txt).Bold().FontSize(8);
    }

    private static void Cel(IContainer c, string txt, bool direita = false)
    {
        // Body cell style: a thinner, lighter border than the header and slightly less vertical
        // padding.
        var b = c.Border(0.5f).BorderColor("#E2E8F0").PaddingVertical(2.5f).PaddingHorizontal(4);
        if (direita) b = b.AlignRight();
        b.Text(txt).FontSize(8);
    }

    private static void TituloSecao(IContainer c, string titulo)
    {
        // Section heading placed above each table in the content column.
        c.PaddingBottom(2).Text(titulo).Bold().FontSize(9.5f).FontColor(Primaria);
    }

    /// <summary>
    /// Light background used only by the header cells in Cab.
    /// </summary>
    private static readonly string Azul = "#D9E1F2";
}
