/*
 * Renders an invoice and an 80-row report to PDF in the temporary folder from BancoTemporario. The
 * text is then pulled out with the external pdftotext tool, and the tests look for expected
 * strings. Because the checks read extracted text, they depend on pdftotext being found on the
 * PATH and on the text its -layout mode produces.
 */
using System.Diagnostics;
using BravoDex.Core.Data;
using BravoDex.Core.Models;
using BravoDex.Core.Pdf;

namespace BravoDex.Tests;

public class PdfTests : BancoTemporario
{
    /// <summary>
    /// Writes the extracted text beside the PDF as caminho plus ".txt". It waits for the process to
    /// exit so the file is complete before it is read.
    /// </summary>
    private string TextoDoPdf(string caminho)
    {
        var txt = caminho + ".txt";
        using (var p = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{caminho}\" \"{txt}\"") { UseShellExecute = false }))
            p!.WaitForExit();
        return File.ReadAllText(txt);
    }

    [Fact]
    public void FaturaPdf_Salvar_escreve_numero_cliente_e_total()
    {
        var emp = new Empresa { RazaoSocial = "Locadora Norte Ltda", Cnpj = "11222333000181", ChavePix = "pix@norte.example" };
        var f = new Fatura
        {
            Numero = "2026-007", DestNome = "Construtora Horizonte SA", DataEmissao = "2026-12-01", Vencimento = "2026-12-20",
            Obra = "Ponte do Rio", Medicao = "6ª Medição", PeriodoInicio = "2026-12-01", PeriodoFim = "2026-12-11",
            MostrarTransporte = true, TranspNome = "Transportes Sul",
        };
        // The item total comes from Recalcular: 11 × 350 = 3850. The invoice sums this total, and
        // the PDF must show it as R$ 3.850,00.
        f.Itens.Add(new FaturaItem { Descricao = "Retroescavadeira", Unidade = "DIÁRIA", Quantidade = 11, ValorUnitario = 350 });
        f.Itens[0].Recalcular();
        f.ValorTotal = f.Itens.Sum(i => i.ValorTotal);
        f.ValorPorExtenso = ValorPorExtenso.ComPrefixo(f.ValorTotal);
        var arq = Path.Combine(Pasta, "fatura.pdf");

        FaturaPdf.Salvar(f, emp, arq);

        var texto = TextoDoPdf(arq);
        Assert.Contains("2026-007", texto);
        Assert.Contains("Construtora Horizonte SA", texto);
        Assert.Contains("R$ 3.850,00", texto);
        // The period from 01 to 11 December counts both end days, which gives 11 days.
        Assert.Contains("6ª Medição – Período 01/12/2026 a 11/12/2026 (11 dias)", texto);
        Assert.Contains("Transportes Sul", texto);
        Assert.Contains("PIX: pix@norte.example", texto);
    }

    [Fact]
    public void RelatorioPdf_Salvar_quebra_pagina_e_repete_cabecalho()
    {
        // Eighty rows at 100 each are enough to force a page break, and they give a grand total of
        // 8000.
        var faturas = Enumerable.Range(1, 80).Select(i => new FaturaResumo
        {
            Id = i, Numero = $"2026-{i:000}", DataEmissao = "2026-03-01", DestNome = i % 2 == 0 ? "Cliente Par" : "Cliente Ímpar",
            Obra = "Obra " + (i % 3), ValorTotal = 100,
        }).ToList();
        var arq = Path.Combine(Pasta, "relatorio.pdf");

        RelatorioPdf.Salvar(faturas, "Locadora Norte", "01/03/2026 a 31/03/2026", new DateTime(2026, 4, 1, 9, 30, 0), arq);

        // pdftotext separates pages with form feeds. Blank pieces are dropped before the pages are
        // counted.
        var paginas = TextoDoPdf(arq).Split('\f').Where(p => p.Trim().Length > 0).ToList();
        Assert.True(paginas.Count >= 2);
        Assert.Contains("2026-001", paginas[0]);
        Assert.Contains("2026-080", string.Join("", paginas));
        // The grand total is expected on the first page, before all rows have been listed.
        Assert.Contains("R$ 8.000,00", paginas[0]);
        // Every page must carry its own "Página n / total" footer. IndexOf gives the page's
        // position as long as the page texts differ.
        Assert.All(paginas, p => Assert.Contains($"Página {paginas.IndexOf(p) + 1} / {paginas.Count}", p));
        // The header word on the second page shows that the table header is repeated after the
        // break.
        Assert.Contains("Número", paginas[1]);
    }
}
