/*
 * Builds an A4 rental-invoice PDF with QuestPDF from a Fatura and the issuing Empresa, returned as
 * a byte array or written to a file path. Montar declares one page. Its content column stacks the
 * header, site bar, operation type, recipient block, amount-in-words strip and an item table that
 * stretches down to the footer. The footer holds the total, an optional carrier block, additional
 * data, the receipt and closing notes. Each section is a private static method that draws into the
 * container it gets, and most labelled fields go through Celula; the only shared state is a static
 * flag that sets the license once.
 */
using BravoDex.Core.Models;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BravoDex.Core.Pdf;

/// <summary>
/// Fatura de locação em PDF.
///
/// Estrutura, na ordem do documento:
///   1. Cabeçalho — logo (esq.) · dados da empresa (centro) · bloco FATURA DE LOCAÇÃO + Nº (dir.);
///   2. Barra OBRA (faixa azul);
///   3. Natureza da Operação;
///   4. Destinatário/Remetente — Nome, CNPJ, Endereço, Bairro, CEP, Município, UF, Fone, Insc. Estadual;
///   5. Valor por extenso + VENCIMENTO (faixa azul);
///   6. Equipamento locado (tabela);
///   7. Texto legal + TOTAL;
///   8. Transportador / volumes;
///   9. Dados adicionais — medição, pagamento (PIX e dados bancários), informações complementares + caixa Nº;
///  10. Recibo de pagamento.
///
/// O transportador só aparece quando o documento está marcado para isso.
/// </summary>
public static class FaturaPdf
{
    /// <summary>
    /// Starts false; the first call to Montar sets the QuestPDF Community license and flips this
    /// flag, so later calls skip the assignment.
    /// </summary>
    private static bool _licenca;

    // Linhas do formulário são finas (0,8 pt).
    private const float Traco = 0.8f;
    /// <summary>
    /// Grey for the small field labels and footer notes; CinzaBox is the lighter fill behind the
    /// amount-in-words label and the receipt sentence.
    /// </summary>
    private static readonly string Cinza = Colors.Grey.Darken2;
    private static readonly string CinzaBox = Colors.Grey.Lighten3;
    /// <summary>
    /// Fill for section titles, the site bar, the table header, the due-date box and the
    /// control-number box; AzulForte is used only behind the TOTAL label.
    /// </summary>
    private const  string Azul = "#D9E1F2";
    private const  string AzulForte = "#B8CCE4";

    /// <summary>
    /// Each call composes a fresh document through Montar and renders it in memory; Salvar does the
    /// same but writes the result straight to the given path.
    /// </summary>
    public static byte[] Gerar(Fatura f, Empresa emitente) => Montar(f, emitente).GeneratePdf();

    public static void Salvar(Fatura f, Empresa emitente, string caminho) =>
        Montar(f, emitente).GeneratePdf(caminho);

    private static IDocument Montar(Fatura f, Empresa e)
    {
        // Gerar and Salvar both pass through here, so the license is set before any document is
        // composed or generated.
        if (!_licenca)
        {
            QuestPDF.Settings.License = LicenseType.Community;
            _licenca = true;
        }

        return Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                // QuestPDF sizes are in points, so the margin is 16 pt; the font list gives a
                // fallback family when the first is not installed.
                page.Margin(16);
                page.DefaultTextStyle(t => t.FontSize(7f).FontColor(Colors.Black).FontFamily("Segoe UI", "Arial"));

                // The footer is laid out at the bottom of the page and the content gets the height
                // left above it.
                page.Content().Column(col =>
                {
                    col.Item().Element(x => Cabecalho(x, f, e));
                    col.Item().Element(x => BarraObra(x, f));
                    col.Item().Element(x => Natureza(x, f));

                    col.Item().Element(x => TituloSecao(x, "DESTINATÁRIO / REMETENTE"));
                    col.Item().Element(x => Destinatario(x, f));
                    col.Item().Element(x => TituloSecao(x, "FATURA"));
                    col.Item().Element(x => ValorExtenso(x, f));
                    col.Item().Element(x => TituloSecao(x, "DADOS DO EQUIPAMENTO LOCADO"));
                    // Extend makes the table fill the remaining content height, so its empty
                    // filler row reaches down to the footer even when there are only a few items.
                    col.Item().Extend().Element(x => TabelaItens(x, f));
                });

                // Every block added here takes height from the content area, so turning on the
                // carrier block leaves less room for item rows.
                page.Footer().Column(col =>
                {
                    col.Item().Element(x => TotalRodape(x, f));
                    // The carrier heading and its fields are added together, so the heading does
                    // not appear without the fields.
                    if (f.MostrarTransporte)
                    {
                        col.Item().Element(x => TituloSecao(x, "TRANSPORTADOR / VOLUMES TRANSPORTADOS"));
                        col.Item().Element(x => Transportador(x, f));
                    }
                    col.Item().Element(x => TituloSecao(x, "DADOS ADICIONAIS"));
                    col.Item().Element(x => DadosAdicionais(x, f, e));
                    col.Item().PaddingTop(4).Element(x => Recibo(x, f, e));
                    col.Item().PaddingTop(2).Row(r =>
                    {
                        r.RelativeItem(1).AlignLeft().Text("Documento de controle — sem valor fiscal.")
                            .FontSize(5.5f).FontColor(Cinza);
                        r.RelativeItem(1).AlignRight().Text("Emitido por Brisa Aluguéis").FontSize(5.5f).FontColor(Cinza);
                    });
                });
            });
        });
    }

    // ------------------------------------------------------------------ 1. Cabeçalho

    private static void Cabecalho(IContainer c, Fatura f, Empresa e)
    {
        // Logo | dados da empresa | bloco da fatura — proporção 2,3 : 5 : 2,5.
        // O logo fica dentro de um quadro só dele, à esquerda; sem logo, o nome de exibição o substitui.
        c.Border(Traco).Row(r =>
        {
            r.RelativeItem(2.3f).Border(0.5f).Padding(4).Column(col =>
            {
                col.Item().AlignCenter().Text("EMITENTE").FontSize(5).FontColor(Cinza);
                // The fixed 46 pt box keeps the header height the same whether an image or the
                // fallback text is drawn.
                col.Item().PaddingTop(3).Height(46).AlignCenter().AlignMiddle().Element(logo =>
                {
                    // Both checks matter: a blank path skips the file lookup, and a path to a
                    // missing file also falls back to the display name.
                    if (!string.IsNullOrWhiteSpace(e.LogoPath) && File.Exists(e.LogoPath))
                        logo.MaxHeight(46).Image(e.LogoPath).FitArea();
                    else
                        logo.Text(e.NomeExibicao).Bold().FontSize(11).FontColor("#B91C1C");
                });
            });

            r.RelativeItem(5f).Border(0.5f).Padding(6).Column(col =>
            {
                col.Item().AlignCenter().Text(e.RazaoSocial).Bold().FontSize(11);
                col.Item().PaddingTop(4).Text("Endereço: " + e.EnderecoLinha);
                col.Item().Text("Cidade: " + e.CidadeUf + "    CEP: " + Formatadores.Cep(e.Cep));
                col.Item().Text("CNPJ: " + e.DocumentoFormatado);
                // Blank fields become empty strings and are filtered out, so separators appear
                // only between present values; with phone and email set but no IE the line is
                // "Fone: X    email", and with all three blank no line is added.
                var extras = new[]
                {
                    string.IsNullOrWhiteSpace(e.Telefone) ? "" : "Fone: " + e.Telefone,
                    string.IsNullOrWhiteSpace(e.InscricaoEstadual) ? "" : "IE: " + e.InscricaoEstadual,
                    string.IsNullOrWhiteSpace(e.Email) ? "" : e.Email,
                }.Where(s => s.Length > 0);
                var linha2 = string.Join("    ", extras);
                if (linha2.Length > 0) col.Item().Text(linha2);
            });

            r.RelativeItem(2.5f).Border(0.5f).Column(col =>
            {
                col.Item().Border(0.5f).PaddingVertical(6).PaddingHorizontal(4)
                    .AlignCenter().Column(cc =>
                    {
                        cc.Item().AlignCenter().Text("FATURA DE LOCAÇÃO").Bold().FontSize(11);
                        cc.Item().AlignCenter().Text("Documento de controle — não fiscal").FontSize(5.5f).FontColor(Cinza);
                    });

                // The number box takes whatever width is left after the fixed 54 pt sheet box.
                col.Item().Row(rr =>
                {
                    rr.RelativeItem(1).Border(0.5f).PaddingVertical(4).AlignCenter().Column(c2 =>
                    {
                        c2.Item().AlignCenter().Text("Nº").FontSize(6).FontColor(Cinza);
                        c2.Item().AlignCenter().Text(f.Numero).Bold().FontSize(14);
                    });
                    rr.ConstantItem(54).Border(0.5f).PaddingVertical(4).AlignCenter().Column(c2 =>
                    {
                        c2.Item().AlignCenter().Text("FOLHA").FontSize(6).FontColor(Cinza);
                        // The sheet count is fixed text and is not computed from the rendered
                        // pages.
                        c2.Item().AlignCenter().Text("1 / 1").FontSize(9);
                    });
                });
            });
        });
    }

    /// <summary>
    /// Prints the site name in a single centred bold line on the light band.
    /// </summary>
    private static void BarraObra(IContainer c, Fatura f) =>
        c.Border(Traco).Background(Azul).PaddingVertical(3).AlignCenter()
            .Text("OBRA: " + f.Obra).Bold().FontSize(9);

    private static void Natureza(IContainer c, Fatura f) =>
        Celula(c.Border(Traco), "NATUREZA DA OPERAÇÃO", f.NaturezaOperacao, fonte: 8);

    private static void Destinatario(IContainer c, Fatura f)
    {
        // Widths come from relative weights per row, and the rows sum to 9, 10 and 9.9, so column
        // edges do not line up from row to row; in the first row, for example, the name gets 5/9
        // of the width.
        c.Border(Traco).Column(col =>
        {
            col.Item().Row(r =>
            {
                Celula(r.RelativeItem(5), "NOME / RAZÃO SOCIAL", f.DestNome, 8.5f, negrito: true);
                Celula(r.RelativeItem(2), "CNPJ / CPF", Formatadores.CpfCnpj(f.DestCpfCnpj));
                Celula(r.RelativeItem(2), "DATA DA EMISSÃO", f.DataEmissaoBr, centralizado: true);
            });
            col.Item().Row(r =>
            {
                Celula(r.RelativeItem(5), "ENDEREÇO", f.DestEndereco);
                Celula(r.RelativeItem(2), "BAIRRO / DISTRITO", f.DestBairro);
                Celula(r.RelativeItem(1.4f), "CEP", Formatadores.Cep(f.DestCep));
                Celula(r.RelativeItem(1.6f), "DATA SAÍDA/ENTRADA",
                    Formatadores.DataBr(f.DataSaida), centralizado: true);
            });
            col.Item().Row(r =>
            {
                Celula(r.RelativeItem(3), "MUNICÍPIO", f.DestMunicipio);
                Celula(r.RelativeItem(2.5f), "FONE / FAX", f.DestTelefone);
                Celula(r.RelativeItem(0.8f), "UF", f.DestUf, centralizado: true);
                Celula(r.RelativeItem(2), "INSC. ESTADUAL", f.DestInscricaoEstadual);
                Celula(r.RelativeItem(1.6f), "HORA DA SAÍDA", f.HoraSaida, centralizado: true);
            });
        });
    }

    private static void ValorExtenso(IContainer c, Fatura f)
    {
        c.Border(Traco).Row(r =>
        {
            r.ConstantItem(70).Border(0.5f).Background(CinzaBox).PaddingVertical(4).PaddingHorizontal(3)
                .AlignMiddle().Text("VALOR POR\nEXTENSO").FontSize(6.5f).Bold().FontColor(Cinza);
            // Takes the width left after the 70 pt label and, when present, the 150 pt due-date
            // box, so without a due date the amount text gains those 150 pt.
            r.RelativeItem(1).Border(0.5f).PaddingVertical(6).PaddingHorizontal(6).AlignMiddle()
                .Text(f.ValorPorExtenso).FontSize(9.5f).Bold();
            if (f.TemVencimento)
            {
                r.ConstantItem(150).Border(0.5f).Background(Azul).PaddingVertical(4).PaddingHorizontal(6)
                    .AlignMiddle().Column(col =>
                    {
                        col.Item().Text("VENCIMENTO").FontSize(6).FontColor(Cinza);
                        col.Item().Text(f.VencimentoBr).FontSize(11).Bold();
                    });
            }
        });
    }

    // ------------------------------------------------------------------ Itens

    private static void TabelaItens(IContainer c, Fatura f)
    {
        c.Border(Traco).Column(col =>
        {
            // Header, item and filler rows all use the weights 6:1:1.2:1.8:1.8; changing one row
            // without the others breaks the vertical rules of the table.
            col.Item().Background(Azul).Row(r =>
            {
                CabTab(r.RelativeItem(6), "D E S C R I Ç Ã O", esquerda: true);
                CabTab(r.RelativeItem(1), "UNID.");
                CabTab(r.RelativeItem(1.2f), "QUANT.");
                CabTab(r.RelativeItem(1.8f), "VALOR UNITÁRIO");
                CabTab(r.RelativeItem(1.8f), "VALOR TOTAL");
            });

            // One row per item, in list order; each item's ValorTotal is printed as supplied and
            // not recomputed from quantity and unit price.
            foreach (var it in f.Itens)
            {
                col.Item().Row(r =>
                {
                    LinTab(r.RelativeItem(6), it.Descricao, esquerda: true);
                    LinTab(r.RelativeItem(1), it.Unidade, centralizado: true);
                    LinTab(r.RelativeItem(1.2f), Formatadores.Quantidade(it.Quantidade), direita: true);
                    LinTab(r.RelativeItem(1.8f), Formatadores.Moeda(it.ValorUnitario), direita: true);
                    LinTab(r.RelativeItem(1.8f), Formatadores.Moeda(it.ValorTotal), direita: true);
                });
            }

            // Extend stretches this row of empty bordered cells over the leftover height, drawing
            // the column rules down to the bottom of the table.
            col.Item().Extend().Row(r =>
            {
                r.RelativeItem(6).Border(0.5f);
                r.RelativeItem(1).Border(0.5f);
                r.RelativeItem(1.2f).Border(0.5f);
                r.RelativeItem(1.8f).Border(0.5f);
                r.RelativeItem(1.8f).Border(0.5f);
            });
        });
    }

    private static void CabTab(IContainer c, string t, bool esquerda = false)
    {
        var b = c.Border(0.5f).PaddingVertical(3).PaddingHorizontal(3);
        (esquerda ? b.AlignLeft() : b.AlignCenter()).Text(t).FontSize(7).Bold();
    }

    private static void LinTab(IContainer c, string t, bool esquerda = false, bool centralizado = false,
                               bool direita = false)
    {
        var b = c.Border(0.5f).PaddingVertical(3).PaddingHorizontal(4);
        // Right alignment wins when both flags are set; with neither, no alignment is applied and
        // the text keeps the container's default placement.
        var alvo = direita ? b.AlignRight() : centralizado ? b.AlignCenter() : b;
        alvo.Text(t).FontSize(8);
    }

    private static void TotalRodape(IContainer c, Fatura f)
    {
        // Legal text, the TOTAL label and the amount, weighted 5:1.3:2; the amount comes from
        // f.ValorTotal, not from summing the items here.
        c.Border(Traco).Row(r =>
        {
            r.RelativeItem(5).Border(0.5f).Padding(5).AlignMiddle().Text(f.TextoLegal).FontSize(6.5f).Italic();
            r.RelativeItem(1.3f).Border(0.5f).Background(AzulForte).PaddingVertical(8)
                .AlignCenter().AlignMiddle().Text("TOTAL").Bold().FontSize(13);
            r.RelativeItem(2).Border(0.5f).PaddingHorizontal(6)
                .AlignMiddle().AlignRight().Text(Formatadores.MoedaRs(f.ValorTotal)).Bold().FontSize(13);
        });
    }

    // ------------------------------------------------------------------ Transporte / adicionais

    private static void Transportador(IContainer c, Fatura f)
    {
        // A case-insensitive match on "DESTINATÁRIO" gives code 2; any other value, including an
        // empty string, prints "1 - EMITENTE".
        var frete = f.FretePorConta.Equals("DESTINATÁRIO", StringComparison.OrdinalIgnoreCase)
            ? "2 - DESTINATÁRIO" : "1 - EMITENTE";
        c.Border(Traco).Column(col =>
        {
            col.Item().Row(r =>
            {
                // Items in a row share the tallest item's height, so the 24 pt minimum on the
                // first cell sets the height of the whole row.
                Celula(r.RelativeItem(4), "NOME / RAZÃO SOCIAL", f.TranspNome, minAltura: 24);
                Celula(r.RelativeItem(2), "FRETE POR CONTA", frete, fonte: 7.5f);
                Celula(r.RelativeItem(2), "PLACA DO VEÍCULO", f.TranspPlaca);
                Celula(r.RelativeItem(0.8f), "UF", f.TranspUf, centralizado: true);
                Celula(r.RelativeItem(2), "CNPJ / CPF", Formatadores.CpfCnpj(f.TranspCnpj));
            });
            col.Item().Row(r =>
            {
                // Fields given "" are still drawn as labelled empty boxes, so the form keeps its
                // full layout.
                Celula(r.RelativeItem(5), "ENDEREÇO", "", minAltura: 24);
                Celula(r.RelativeItem(2), "MUNICÍPIO", f.TranspMunicipio);
                Celula(r.RelativeItem(0.8f), "UF", "");
                Celula(r.RelativeItem(2), "INSCRIÇÃO ESTADUAL", "");
            });
            col.Item().Row(r =>
            {
                Celula(r.RelativeItem(1.5f), "QUANTIDADE", f.VolQuantidade, minAltura: 24);
                Celula(r.RelativeItem(2), "ESPÉCIE", f.VolEspecie);
                Celula(r.RelativeItem(2), "MARCA", "");
                Celula(r.RelativeItem(2), "NÚMERO", "");
                Celula(r.RelativeItem(1.5f), "PESO BRUTO", f.VolPesoBruto);
                Celula(r.RelativeItem(1.5f), "PESO LÍQUIDO", "");
            });
        });
    }

    private static void DadosAdicionais(IContainer c, Fatura f, Empresa e)
    {
        c.Border(Traco).Row(r =>
        {
            // The 62 pt minimum keeps this box tall even when all three optional lines are missing
            // and only the label remains.
            r.RelativeItem(5).Border(0.5f).MinHeight(62).Padding(5).Column(col =>
            {
                col.Item().Text("INFORMAÇÕES COMPLEMENTARES").FontSize(5).FontColor(Cinza);
                // Each optional line is added only when it has content, so a blank value leaves no
                // gap from its top padding.
                if (!string.IsNullOrWhiteSpace(f.ResumoMedicao))
                    col.Item().PaddingTop(3).Text(f.ResumoMedicao).FontSize(8.5f).Bold().FontColor("#1E3A5F");

                var pag = MontarPagamento(e);
                if (pag.Length > 0)
                    col.Item().PaddingTop(3).Text(pag).FontSize(8).Bold().FontColor("#0F5132");

                if (!string.IsNullOrWhiteSpace(f.InformacoesComplementares))
                    col.Item().PaddingTop(3).Text(f.InformacoesComplementares).FontSize(8);
            });

            r.RelativeItem(2).Border(0.5f).Background(Azul).Padding(5).Column(col =>
            {
                col.Item().AlignCenter().Text("Nº DE CONTROLE").FontSize(6).FontColor(Cinza);
                // Shows the same number as the header block, on the light fill.
                col.Item().PaddingTop(12).AlignCenter().Text(f.Numero).Bold().FontSize(14);
            });
        });
    }

    private static void Recibo(IContainer c, Fatura f, Empresa e)
    {
        c.Border(Traco).Column(col =>
        {
            // One bold line that combines the issuer name, the invoice number and the total
            // formatted by MoedaRs.
            col.Item().Background(CinzaBox).PaddingVertical(3).PaddingHorizontal(5)
                .Text($"RECEBEMOS DE {e.RazaoSocial} A FATURA DE LOCAÇÃO Nº {f.Numero} " +
                      $"NO VALOR DE {Formatadores.MoedaRs(f.ValorTotal)}.")
                .FontSize(7).Bold();

            col.Item().Row(r =>
            {
                // Both boxes stay empty at a 36 pt minimum height, with a 1:3 split that gives the
                // signature box three quarters of the width.
                Celula(r.RelativeItem(1), "DATA DO RECEBIMENTO", "", minAltura: 36);
                Celula(r.RelativeItem(3), "IDENTIFICAÇÃO E ASSINATURA DO RECEBEDOR", "", minAltura: 36);
            });
        });
    }

    /// <summary>PIX + dados bancários em uma linha única e discreta.</summary>
    private static string MontarPagamento(Empresa e)
    {
        var partes = new List<string>();
        if (!string.IsNullOrWhiteSpace(e.ChavePix)) partes.Add("PIX: " + e.ChavePix);
        if (!string.IsNullOrWhiteSpace(e.DadosBancarios)) partes.Add(e.DadosBancarios);
        // Parts are joined only when at least one exists; a PIX key plus bank data give "Pagamento
        // — PIX: key   |   bank data", and neither gives "", which makes DadosAdicionais skip the
        // line.
        return partes.Count == 0 ? "" : "Pagamento — " + string.Join("   |   ", partes);
    }

    private static void TituloSecao(IContainer c, string titulo) =>
        c.Border(Traco).Background(Azul).PaddingVertical(1.8f).PaddingHorizontal(5)
            .Text(titulo).FontSize(6.5f).Bold().FontColor(Cinza);

    /// <summary>
    /// Draws a small grey label above a value inside one thin border; it is used for operation,
    /// recipient, carrier and receipt fields.
    /// </summary>
    private static void Celula(IContainer c, string rotulo, string valor, float fonte = 8f,
                               bool centralizado = false, bool negrito = false, float minAltura = 0)
    {
        var caixa = c.Border(0.5f);
        // The minimum height is applied before the padding, so it includes the padding inside the
        // border.
        if (minAltura > 0) caixa = caixa.MinHeight(minAltura);
        caixa = caixa.PaddingVertical(1.8f).PaddingHorizontal(3);
        caixa.Column(col =>
        {
            col.Item().Text(rotulo).FontSize(5).FontColor(Cinza);
            var linha = col.Item();
            // Only centring is optional; otherwise the value keeps the default placement under the
            // label.
            if (centralizado) linha = linha.AlignCenter();
            var txt = linha.Text(valor).FontSize(fonte);
            // Bold changes the text descriptor in place, so its return value need not be kept.
            if (negrito) txt.Bold();
        });
    }
}
