/*
 * Lists invoice summaries filtered by date range, issuer, client and a text match on the work
 * site, and shows their total. From that list it can export a report PDF, export a CSV, or write
 * one PDF per invoice into a folder. The constructor builds the layout, fills the two combo boxes
 * and then calls Recarregar, which queries the repository and stores the rows in _ultima. The
 * grid, the total label and all three exports read _ultima, so they reflect the last Recarregar
 * call rather than a new query.
 */
using BravoDex.Core.Data;
using BravoDex.Core.Models;
using BravoDex.Core.Pdf;
using BravoDex.Core.Servicos;

namespace BravoDex.App;

/// <summary>
/// Relatório de Faturamento: filtra por período / emitente / cliente / obra e exporta em
/// PDF, CSV ou gera os PDFs das faturas em lote.
/// </summary>
public sealed class RelatorioForm : Form
{
    /// <summary>
    /// The repositories serve three jobs: filling the combos, running the period query, and loading
    /// full records for batch PDF generation.
    /// </summary>
    private readonly FaturaRepositorio _faturas = new();
    private readonly EmpresaRepositorio _empresas = new();
    private readonly ClienteRepositorio _clientes = new();

    /// <summary>
    /// The constructor sets the starting range from 1 January of the current year to today.
    /// </summary>
    private readonly DateTimePicker _de = new() { Format = DateTimePickerFormat.Short, Width = 120, Font = Ui.UiTheme.Base };
    private readonly DateTimePicker _ate = new() { Format = DateTimePickerFormat.Short, Width = 120, Font = Ui.UiTheme.Base };
    private readonly ComboBox _cboEmit = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, Font = Ui.UiTheme.Base };
    private readonly ComboBox _cboCli = new() { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, Font = Ui.UiTheme.Base };
    private readonly TextBox _obra = Ui.UiTheme.Caixa(160);
    private readonly DataGridView _grade = new();
    private readonly Label _lblTotal = new() { Font = new Font("Segoe UI", 15f, FontStyle.Bold), ForeColor = Ui.UiTheme.Primaria, AutoSize = true };

    /// <summary>
    /// Holds the rows from the most recent Recarregar. An empty list makes TemDados block every
    /// export.
    /// </summary>
    private IReadOnlyList<FaturaResumo> _ultima = new List<FaturaResumo>();

    public RelatorioForm()
    {
        Text = "Relatório de Faturamento";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(1060, 620);
        ClientSize = new Size(1150, 670);
        BackColor = Ui.UiTheme.Fundo;
        Font = Ui.UiTheme.Base;
        Icon = Ui.Recursos.IconeJanela();

        var hoje = DateTime.Today;
        // Opened on any day, the range starts on 1 January of that same year.
        _de.Value = new DateTime(hoje.Year, 1, 1);
        _ate.Value = hoje;

        Controls.Add(ConstruirCorpo());
        // The combos are filled before Recarregar so their selected items are the "all"
        // placeholders with Id 0, which the query treats as no filter.
        CarregarFiltros();
        Recarregar();
    }

    private Control ConstruirCorpo()
    {
        // Four rows: the title at 40 px, the filter bar at 76 px, the grid taking all remaining
        // height, and the footer at 62 px.
        var raiz = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 4, Padding = new Padding(18) };
        raiz.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
        raiz.RowStyles.Add(new RowStyle(SizeType.Absolute, 76f));
        raiz.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        raiz.RowStyles.Add(new RowStyle(SizeType.Absolute, 62f));

        raiz.Controls.Add(new Label
        {
            Text = "Relatório de Faturamento", Font = Ui.UiTheme.TituloFonte,
            ForeColor = Ui.UiTheme.Texto, AutoSize = true
        }, 0, 0);
        raiz.Controls.Add(Filtros(), 0, 1);
        raiz.Controls.Add(ConstruirGrade(), 0, 2);
        raiz.Controls.Add(Rodape(), 0, 3);
        return raiz;
    }

    private Control Filtros()
    {
        var barra = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
        barra.Controls.Add(Campo("De", _de));
        barra.Controls.Add(Campo("Até", _ate));
        barra.Controls.Add(Campo("Emitente", _cboEmit));
        barra.Controls.Add(Campo("Cliente", _cboCli));
        barra.Controls.Add(Campo("Obra contém", _obra));

        var btnFiltrar = Ui.UiTheme.ComIcone(Ui.UiTheme.BotaoPrimario("Filtrar"), "buscar", "🔍", 16, Color.White);
        btnFiltrar.AutoSize = true;
        btnFiltrar.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        btnFiltrar.MinimumSize = new Size(104, 40);
        btnFiltrar.Margin = new Padding(6, 18, 0, 0);
        btnFiltrar.Click += (_, _) => Recarregar();
        barra.Controls.Add(btnFiltrar);
        return barra;
    }

    private static Control Campo(string rotulo, Control controle)
    {
        // The panel is the control's width plus 8 px. The label sits at the top and the control is
        // placed at y = 18 beneath it, which fits in the 52 px height.
        var coluna = new Panel { Width = controle.Width + 8, Height = 52, Margin = new Padding(0, 0, 12, 0) };
        coluna.Controls.Add(Ui.UiTheme.RotuloCampo(rotulo));
        controle.Location = new Point(2, 18);
        coluna.Controls.Add(controle);
        return coluna;
    }

    private Control ConstruirGrade()
    {
        Ui.UiTheme.EstilizarGrade(_grade);
        _grade.Dock = DockStyle.Fill;
        // With auto-generation off, only the six columns below appear. Each DataPropertyName binds
        // to a property of FaturaResumo.
        _grade.AutoGenerateColumns = false;
        _grade.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Número", DataPropertyName = "Numero", Width = 100 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Emissão", DataPropertyName = "DataEmissaoBr", Width = 100 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Emitente", DataPropertyName = "EmitenteNome", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 30 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Cliente", DataPropertyName = "DestNome", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 30 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Obra", DataPropertyName = "Obra", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 25 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
        {
            HeaderText = "Valor", DataPropertyName = "ValorFormatado", Width = 130,
            DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleRight, Font = Ui.UiTheme.Negrito }
        });
        return _grade;
    }

    private Control Rodape()
    {
        var raiz = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
        raiz.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
        raiz.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));

        var resumo = new FlowLayoutPanel { Dock = DockStyle.Fill };
        resumo.Controls.Add(new Label { Text = "TOTAL", Font = Ui.UiTheme.Negrito, ForeColor = Ui.UiTheme.Sub, AutoSize = true, Margin = new Padding(4, 14, 8, 0) });
        _lblTotal.Margin = new Padding(0, 8, 0, 0);
        resumo.Controls.Add(_lblTotal);
        raiz.Controls.Add(resumo, 0, 0);

        // With right-to-left flow, the first button added ("Gerar PDFs") sits at the right edge
        // and "PDF do relatório" ends up leftmost.
        var acoes = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        acoes.Controls.Add(Botao("Gerar PDFs (lote)", "gerar-pdf", "🖨️", Ui.UiTheme.Texto, GerarLote));
        acoes.Controls.Add(Botao("Exportar CSV", "copiar", "📄", Ui.UiTheme.Texto, ExportarCsv));
        acoes.Controls.Add(Botao("PDF do relatório", "faturas", "📊", Color.White, ExportarPdf, Ui.UiTheme.Primaria));
        raiz.Controls.Add(acoes, 1, 0);
        return raiz;
    }

    private Button Botao(string texto, string slug, string emoji, Color frente, Action aoClicar, Color? fundo = null)
    {
        // Passing a background colour gives a primary button in that colour; otherwise a
        // secondary-styled button is used.
        Button b = fundo is { } color ? Ui.UiTheme.BotaoPrimario(texto, color) : Ui.UiTheme.BotaoSecundario(texto);
        Ui.UiTheme.ComIcone(b, slug, emoji, 18, frente);
        b.AutoSize = true;
        b.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        b.MinimumSize = new Size(120, 42);
        b.Margin = new Padding(8, 6, 0, 0);
        b.Click += (_, _) => aoClicar();
        return b;
    }

    // ------------------------------------------------------------------
    // Dados
    // ------------------------------------------------------------------
    private void CarregarFiltros()
    {
        // The Id 0 placeholder stands for "no issuer filter" and is passed straight through to the
        // query as 0.
        var emp = new List<Empresa> { new() { Id = 0, RazaoSocial = "(Todos os emitentes)" } };
        emp.AddRange(_empresas.Listar());
        _cboEmit.DisplayMember = "RazaoSocial";
        _cboEmit.DataSource = emp;

        var cli = new List<Cliente> { new() { Id = 0, RazaoSocial = "(Todos os clientes)" } };
        cli.AddRange(_clientes.Listar());
        _cboCli.DisplayMember = "RazaoSocial";
        _cboCli.DataSource = cli;
    }

    private void Recarregar()
    {
        // An empty or non-Empresa selection falls back to 0, which behaves the same as choosing
        // the placeholder.
        int empresaId = (_cboEmit.SelectedItem as Empresa)?.Id ?? 0;
        int cliId = (_cboCli.SelectedItem as Cliente)?.Id ?? 0;
        // Dates are sent as yyyy-MM-dd strings, so the time of day on the pickers plays no part.
        _ultima = _faturas.ListarPeriodo(
            _de.Value.ToString("yyyy-MM-dd"), _ate.Value.ToString("yyyy-MM-dd"),
            empresaId, cliId, _obra.Text);

        // Clearing DataSource first drops the old binding, so the new list, a fresh copy made by
        // ToList, is bound from scratch.
        _grade.DataSource = null;
        _grade.DataSource = _ultima.ToList();
        // For example, three rows worth 100, 250 and 50 show the MoedaRs form of 400 followed by
        // "(3 fatura(s))".
        _lblTotal.Text = Formatadores.MoedaRs(_ultima.Sum(f => f.ValorTotal)) + $"   ({_ultima.Count} fatura(s))";
    }

    private string PeriodoTexto() => $"{_de.Value:dd/MM/yyyy} a {_ate.Value:dd/MM/yyyy}";

    private string EmitenteTexto() => _cboEmit.SelectedItem is Empresa { Id: > 0 } e ? e.RazaoSocial : "Todos os emitentes";

    /// <summary>
    /// Each export calls this first. On an empty result it shows an information box and returns
    /// false, so no dialog opens.
    /// </summary>
    private bool TemDados()
    {
        if (_ultima.Count == 0)
        {
            MessageBox.Show("Não há faturas no período/filtros selecionados.", "Relatório", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        return true;
    }

    private void ExportarPdf()
    {
        if (!TemDados()) return;
        // The suggested name embeds both ends of the range as yyyyMMdd.
        using var dlg = new SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = $"Relatorio_Faturamento_{_de.Value:yyyyMMdd}_{_ate.Value:yyyyMMdd}.pdf" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            RelatorioPdf.Salvar(_ultima, EmitenteTexto(), PeriodoTexto(), DateTime.Now, dlg.FileName);
            // The saved file is opened with its default application through the shell. A failure
            // here, like a failure while saving, goes to Erro.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
        }
        catch (Exception ex) { Erro(ex); }
    }

    private void ExportarCsv()
    {
        if (!TemDados()) return;
        using var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = $"Faturamento_{_de.Value:yyyyMMdd}_{_ate.Value:yyyyMMdd}.csv" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            RelatorioExport.ExportarCsv(_ultima, dlg.FileName);
            // Opens the CSV through the shell in the same way the PDF export does.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
        }
        catch (Exception ex) { Erro(ex); }
    }

    /// <summary>
    /// Writes each listed invoice to its own PDF in the chosen folder and counts how many were
    /// written.
    /// </summary>
    private void GerarLote()
    {
        if (!TemDados()) return;
        using var dlg = new FolderBrowserDialog { Description = "Pasta para salvar os PDFs das faturas" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;

        // The finally block restores the default cursor even when generation throws.
        Cursor = Cursors.WaitCursor;
        int n = 0;
        try
        {
            foreach (FaturaResumo r in _ultima)
            {
                // Each summary row is reloaded as a full Fatura, and its issuer is loaded too,
                // because the invoice PDF needs both. A row whose invoice or issuer is not found
                // is skipped and not counted.
                Fatura? fatura = _faturas.ObterPorId(r.Id);
                if (fatura is null) continue;
                Empresa? emitente = _empresas.ObterPorId(fatura.EmpresaId);
                if (emitente is null) continue;
                // Each file is named "Fatura_" plus the invoice number, inside the selected
                // folder.
                FaturaPdf.Salvar(fatura, emitente, Path.Combine(dlg.SelectedPath, "Fatura_" + fatura.Numero + ".pdf"));
                n++;
            }
        }
        catch (Exception ex) { Erro(ex); }
        finally { Cursor = Cursors.Default; }

        // Shown after every run once a folder was chosen, including runs that ended in an error.
        MessageBox.Show($"{n} PDF(s) gerado(s) em:\n\n{dlg.SelectedPath}", "Relatório", MessageBoxButtons.OK, MessageBoxIcon.Information);
        try
        {
            // Opens the folder through the shell. Any failure to open it is ignored, since the
            // PDFs are already written.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.SelectedPath) { UseShellExecute = true });
        }
        catch { }
    }

    /// <summary>
    /// Shared by all three exports. It only shows the exception message and does not rethrow.
    /// </summary>
    private static void Erro(Exception ex) =>
        MessageBox.Show("Falha: " + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
}
