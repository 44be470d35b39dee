/*
 * Windows Forms dialog that edits and issues one equipment-rental invoice (Fatura), from header
 * fields and bound line items through to saving and PDF output. The constructor builds the layout,
 * fills the emitter and client combos from their repositories, then copies the invoice into the
 * controls while the _carregando flag mutes the numbering handlers. Items live in a BindingList
 * shown by the grid, and the row and grand totals are recalculated after each cell edit. Salvar
 * validates, copies the controls back into _fatura, assigns a number when needed, snapshots the
 * client's data and persists it. GerarPdf saves first, then writes and opens the PDF.
 */
using System.ComponentModel;
using BravoDex.Core.Data;
using BravoDex.Core.Models;
using BravoDex.Core.Pdf;
using BravoDex.App.Ui;

namespace BravoDex.App;

/// <summary>Fatura de Locação de Equipamentos — emissão completa.</summary>
public sealed class FaturaEditForm : Form
{
    /// <summary>
    /// Each form creates its own repository instances; none of them is shared with other forms.
    /// </summary>
    private readonly EmpresaRepositorio _empresas = new();
    private readonly ClienteRepositorio _clientes = new();
    private readonly FaturaRepositorio _faturas = new();

    /// <summary>
    /// The invoice being edited; Salvar writes into it, and once its Id is nonzero AtualizarNumero
    /// stops renumbering and the title shows the number.
    /// </summary>
    private Fatura _fatura;
    /// <summary>
    /// True while controls are filled in code, so the emitter and date handlers do not query the
    /// next number for every intermediate value.
    /// </summary>
    private bool _carregando;

    private readonly ComboBox _cboEmitente = new() { DropDownStyle = ComboBoxStyle.DropDownList, Font = UiTheme.Base };
    private readonly ComboBox _cboCliente = new() { DropDownStyle = ComboBoxStyle.DropDownList, Font = UiTheme.Base };
    private readonly TextBox _numero = UiTheme.Caixa();
    private readonly DateTimePicker _data = new() { Format = DateTimePickerFormat.Short, Font = UiTheme.Base };
    private readonly TextBox _obra = UiTheme.Caixa();
    private readonly TextBox _natureza = UiTheme.Caixa();
    /// <summary>
    /// Left unchecked, the picker means there is no due date, and Salvar then stores an empty
    /// string.
    /// </summary>
    private readonly DateTimePicker _vencimento = new() { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false, Font = UiTheme.Base };

    // Medição / período (referência ao contrato)
    private readonly NumericUpDown _medicaoNum = new()
    { Minimum = 0, Maximum = 999, Font = UiTheme.Base, TextAlign = HorizontalAlignment.Center };
    /// <summary>
    /// Both period pickers must be checked for AtualizarDias to show a day count; unchecked ones
    /// are saved as empty strings.
    /// </summary>
    private readonly DateTimePicker _periodoIni = new() { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false, Font = UiTheme.Base };
    private readonly DateTimePicker _periodoFim = new() { Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false, Font = UiTheme.Base };
    private readonly Label _lblDias = new() { Text = "—", Font = new Font("Segoe UI Semibold", 11.0f, FontStyle.Bold), ForeColor = UiTheme.Primaria, AutoSize = true };
    private readonly TextBox _info = new() { Multiline = true, Font = UiTheme.Base, BorderStyle = BorderStyle.FixedSingle, ScrollBars = ScrollBars.Vertical };
    private readonly DataGridView _grade = new();
    /// <summary>
    /// Acts as the grid's DataSource, so rows added or removed here appear in the grid; Salvar
    /// copies it into _fatura.Itens.
    /// </summary>
    private readonly BindingList<FaturaItem> _itens = new();
    private readonly Label _lblTotal = new() { Font = new Font("Segoe UI", 16.0f, FontStyle.Bold), ForeColor = UiTheme.Primaria, AutoSize = true };

    /// <summary>
    /// An id of 0 or less yields null, and so does a failed lookup, so both cases open a blank new
    /// invoice.
    /// </summary>
    public FaturaEditForm(int faturaId = 0) : this(faturaId > 0 ? new FaturaRepositorio().ObterPorId(faturaId) : null) { }

    /// <summary>Abre uma fatura já carregada (Id 0 = nova fatura, p.ex. cópia de uma medição do mesmo contrato).</summary>
    public FaturaEditForm(Fatura preCarregada)
    {
        // Only affects the window title; a preloaded invoice with Id 0 is otherwise treated
        // exactly like a new one.
        bool copiaMedicao = preCarregada != null && preCarregada.Id == 0;
        _fatura = preCarregada ?? new Fatura();

        Text = _fatura.Id != 0 ? "Fatura " + _fatura.Numero : (copiaMedicao ? "Nova Fatura (cópia de medição)" : "Nova Fatura de Locação");
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(940, 680);
        ClientSize = new Size(1000, 720);
        BackColor = UiTheme.Fundo;
        Font = UiTheme.Base;

        // The order matters: the layout wires the handlers, the combos must hold their lists
        // before CarregarFatura can select the saved emitter and client.
        Controls.Add(ConstruirCorpo());
        CarregarCombos();
        CarregarFatura();
    }

    // ---------- Layout ----------

    private Control ConstruirCorpo()
    {
        // The items row takes all remaining height, while the title, header, info and footer rows
        // keep fixed heights.
        var corpo = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 5, Padding = new Padding(18) };
        corpo.RowStyles.Add(new RowStyle(SizeType.Absolute, 40)); // título
        corpo.RowStyles.Add(new RowStyle(SizeType.Absolute, 188)); // cabeçalho
        corpo.RowStyles.Add(new RowStyle(SizeType.Percent, 100));  // itens
        corpo.RowStyles.Add(new RowStyle(SizeType.Absolute, 78)); // informações
        corpo.RowStyles.Add(new RowStyle(SizeType.Absolute, 58)); // rodapé

        corpo.Controls.Add(new Label { Text = "Fatura de Locação", Font = UiTheme.TituloFonte, ForeColor = UiTheme.Texto, AutoSize = true }, 0, 0);
        corpo.Controls.Add(ConstruirCabecalho(), 0, 1);
        corpo.Controls.Add(ConstruirItens(), 0, 2);
        corpo.Controls.Add(ConstruirInfo(), 0, 3);
        corpo.Controls.Add(ConstruirRodape(), 0, 4);
        return corpo;
    }

    private Control ConstruirCabecalho()
    {
        var cab = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = true };
        _cboEmitente.Width = 360;
        // The number depends on the emitter and the emission year, so changing either refreshes
        // the preview.
        _cboEmitente.SelectedIndexChanged += (s, e) => { if (!_carregando) AtualizarNumero(); };
        _numero.ReadOnly = true;
        _data.Width = 150; _data.ValueChanged += (s, e) => { if (!_carregando) AtualizarNumero(); };
        _cboCliente.Width = 360;
        // Only an initial default; CarregarFatura replaces it with the stored nature of operation,
        // or the same word when that is blank.
        _natureza.Text = "LOCAÇÃO";

        cab.Controls.Add(UiTheme.Campo("Emitente (Locadora) *", _cboEmitente, 360));
        cab.Controls.Add(UiTheme.Campo("Número", _numero, 120));
        cab.Controls.Add(UiTheme.Campo("Data de Emissão", _data, 150));
        cab.Controls.Add(UiTheme.Campo("Vencimento (marque p/ usar)", _vencimento, 180));
        cab.Controls.Add(ConstruirCampoCliente());
        cab.Controls.Add(UiTheme.Campo("Obra / Local", _obra, 380));
        cab.Controls.Add(UiTheme.Campo("Natureza da Operação", _natureza, 180));
        cab.Controls.Add(UiTheme.Campo("Nº da Medição (0 = nenhuma)", _medicaoNum, 170));
        cab.Controls.Add(UiTheme.Campo("Período início (marque)", _periodoIni, 155));
        cab.Controls.Add(UiTheme.Campo("Período fim (marque)", _periodoFim, 155));
        cab.Controls.Add(CampoDias());
        // These handlers are not muted by _carregando; CarregarFatura also calls AtualizarDias at
        // its end.
        _periodoIni.ValueChanged += (s, e) => AtualizarDias();
        _periodoFim.ValueChanged += (s, e) => AtualizarDias();
        return cab;
    }

    private Control CampoDias()
    {
        var p = new Panel { Width = 110, Height = 50, Margin = new Padding(0, 0, 14, 8) };
        p.Controls.Add(UiTheme.RotuloCampo("Total de dias"));
        _lblDias.Location = new Point(2, 20);
        p.Controls.Add(_lblDias);
        return p;
    }

    private void AtualizarDias()
    {
        if (_periodoIni.Checked && _periodoFim.Checked)
        {
            // The count is inclusive: 01/12 to 11/12 gives 10 + 1 = 11 days, the same day gives "1
            // dia", and an end before the start is clamped to 0 and shown as a dash.
            int dias = Math.Max(0, (_periodoFim.Value.Date - _periodoIni.Value.Date).Days + 1);
            _lblDias.Text = dias <= 0 ? "—" : dias + " dia" + (dias == 1 ? "" : "s");
        }
        else _lblDias.Text = "—";
    }

    private Control ConstruirCampoCliente()
    {
        var grupo = new Panel { Width = 470, Height = 56, Margin = new Padding(0, 0, 14, 8) };
        grupo.Controls.Add(UiTheme.RotuloCampo("Cliente (Locatário) *"));
        // Absolute positions place the combo under the field label with the "Novo" button to its
        // right inside the fixed-size panel.
        _cboCliente.SetBounds(2, 20, 360, 24);
        var novo = UiTheme.ComIcone(UiTheme.BotaoPequeno("Novo"), "novo", "➕");
        novo.SetBounds(370, 18, 96, 30);
        novo.Click += (s, e) => NovoCliente();
        grupo.Controls.Add(_cboCliente);
        grupo.Controls.Add(novo);
        return grupo;
    }

    private Control ConstruirItens()
    {
        var bloco = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2 };
        bloco.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
        bloco.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        var barra = new FlowLayoutPanel { Dock = DockStyle.Fill };
        barra.Controls.Add(new Label
        { Text = "Itens da Locação", Font = UiTheme.Negrito, ForeColor = UiTheme.Texto, AutoSize = true, Margin = new Padding(2, 12, 20, 0) });
        var btnCat = UiTheme.ComIcone(UiTheme.BotaoSecundario("Do catálogo"), "equipamentos", "🚚", 18);
        btnCat.AutoSize = true; btnCat.AutoSizeMode = AutoSizeMode.GrowAndShrink; btnCat.MinimumSize = new Size(120, 36); btnCat.Margin = new Padding(0, 6, 8, 0);
        btnCat.Click += (s, e) => AdicionarDoCatalogo();
        var btnAdd = UiTheme.ComIcone(UiTheme.BotaoSecundario("Adicionar item"), "novo", "➕");
        btnAdd.AutoSize = true; btnAdd.AutoSizeMode = AutoSizeMode.GrowAndShrink; btnAdd.MinimumSize = new Size(120, 36); btnAdd.Margin = new Padding(0, 6, 8, 0);
        btnAdd.Click += (s, e) => AdicionarItem();
        var btnDel = UiTheme.ComIcone(UiTheme.BotaoSecundario("Remover item"), "excluir", "🗑️", 16, UiTheme.Vermelho);
        btnDel.AutoSize = true; btnDel.AutoSizeMode = AutoSizeMode.GrowAndShrink; btnDel.MinimumSize = new Size(120, 36); btnDel.Margin = new Padding(0, 6, 8, 0);
        btnDel.Click += (s, e) => RemoverItem();
        var btnVol = UiTheme.ComIcone(UiTheme.BotaoSecundario("Transporte / Volumes"), "equipamentos", "🚚", 16);
        btnVol.AutoSize = true; btnVol.AutoSizeMode = AutoSizeMode.GrowAndShrink; btnVol.MinimumSize = new Size(120, 36); btnVol.Margin = new Padding(24, 6, 8, 0);
        // The transport dialog receives the same Fatura instance that Salvar later persists.
        btnVol.Click += (s, e) => { using var tf = new TransporteForm(_fatura); tf.ShowDialog(this); };
        barra.Controls.Add(btnCat);
        barra.Controls.Add(btnAdd);
        barra.Controls.Add(btnDel);
        barra.Controls.Add(btnVol);

        bloco.Controls.Add(barra, 0, 0);
        ConstruirGradeItens();
        bloco.Controls.Add(_grade, 0, 1);
        return bloco;
    }

    private void ConstruirGradeItens()
    {
        UiTheme.EstilizarGrade(_grade);
        _grade.Dock = DockStyle.Fill;
        // Only the five columns declared below are shown, each bound to a FaturaItem property by
        // name.
        _grade.AutoGenerateColumns = false;
        // Rows are created only through the buttons, never by the grid's blank new-row line.
        _grade.AllowUserToAddRows = false;
        _grade.EditMode = DataGridViewEditMode.EditOnEnter;

        var descr = new DataGridViewTextBoxColumn { HeaderText = "Descrição", DataPropertyName = nameof(FaturaItem.Descricao), AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 100 };
        _grade.Columns.Add(descr);
        var unid = new DataGridViewComboBoxColumn { HeaderText = "Unid.", DataPropertyName = nameof(FaturaItem.Unidade), Width = 90, FlatStyle = FlatStyle.Flat };
        // A cell value must match one of these units; a bound value outside the list raises
        // DataError, which the grid handler suppresses.
        unid.Items.AddRange("DIÁRIA", "MÊS", "SEMANA", "HORA", "UN", "M³", "KM");
        _grade.Columns.Add(unid);
        // Quantities show three decimals and money fields two, in the current culture's number
        // format.
        _grade.Columns.Add(NumCol("Quant.", nameof(FaturaItem.Quantidade), 90, "N3"));
        _grade.Columns.Add(NumCol("Valor Unitário", nameof(FaturaItem.ValorUnitario), 130, "N2"));
        var total = NumCol("Valor Total", nameof(FaturaItem.ValorTotal), 140, "N2");
        // The total column is not editable; its value comes from FaturaItem.Recalcular.
        total.ReadOnly = true;
        total.DefaultCellStyle.BackColor = Color.FromArgb(248, 250, 252);
        _grade.Columns.Add(total);

        _grade.DataSource = _itens;
        // After a cell is committed, that row's total is recomputed and then the grand total is
        // summed again.
        _grade.CellEndEdit += (s, e) => { RecalcularLinha(e.RowIndex); AtualizarTotal(); };
        // Unparseable input, such as text typed into a numeric cell, is swallowed here instead of
        // raising the grid's default error dialog.
        _grade.DataError += (s, e) => { e.ThrowException = false; };
    }

    private static DataGridViewTextBoxColumn NumCol(string titulo, string prop, int largura, string formato)
    {
        var c = new DataGridViewTextBoxColumn { HeaderText = titulo, DataPropertyName = prop, Width = largura };
        // The whole default style is replaced, giving right alignment and the numeric format
        // string.
        c.DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleRight, Format = formato };
        return c;
    }

    private Control ConstruirInfo()
    {
        var p = new Panel { Dock = DockStyle.Fill, Padding = new Padding(0, 6, 0, 0) };
        var rotulo = UiTheme.RotuloCampo("Informações Complementares (ex.: 6ª Medição – Período 01/12/2025 a 11/12/2025)");
        rotulo.Dock = DockStyle.Top;
        _info.Dock = DockStyle.Fill;
        // The Fill control is added before the Top label so that the label docks first and the
        // text box fills only the space left.
        p.Controls.Add(_info);
        p.Controls.Add(rotulo);
        return p;
    }

    private Control ConstruirRodape()
    {
        var rodo = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
        rodo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
        rodo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

        var esq = new FlowLayoutPanel { Dock = DockStyle.Fill };
        esq.Controls.Add(new Label
        { Text = "TOTAL", Font = UiTheme.Negrito, ForeColor = UiTheme.Sub, AutoSize = true, Margin = new Padding(4, 14, 8, 0) });
        esq.Controls.Add(_lblTotal);
        _lblTotal.Margin = new Padding(0, 6, 0, 0);
        rodo.Controls.Add(esq, 0, 0);

        // Right-to-left flow puts the first button added, Gerar PDF, at the far right, followed by
        // Salvar and Fechar.
        var dir = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.RightToLeft };
        var btnPdf = UiTheme.ComIcone(UiTheme.BotaoPrimario("Gerar PDF", UiTheme.Verde), "gerar-pdf", "🖨️", 20, Color.White);
        btnPdf.Click += (s, e) => GerarPdf();
        var btnSalvar = UiTheme.ComIcone(UiTheme.BotaoPrimario("Salvar"), "salvar", "💾", 20, Color.White);
        // The success message appears only when Salvar returns true; on failure Salvar has already
        // shown its own warning.
        btnSalvar.Click += (s, e) => { if (Salvar()) MessageBox.Show("Fatura salva com sucesso.", "Horizon Locação", MessageBoxButtons.OK, MessageBoxIcon.Information); };
        var btnFechar = UiTheme.BotaoSecundario("Fechar");
        btnFechar.Click += (s, e) => Close();
        dir.Controls.Add(btnPdf);
        dir.Controls.Add(btnSalvar);
        dir.Controls.Add(btnFechar);
        rodo.Controls.Add(dir, 1, 0);
        return rodo;
    }

    // ---------- Dados ----------

    private void CarregarCombos()
    {
        // Assigning a DataSource changes the selection and fires SelectedIndexChanged, so the flag
        // keeps the emitter handler from numbering mid-load.
        _carregando = true;
        _cboEmitente.DisplayMember = nameof(Empresa.RazaoSocial);
        _cboEmitente.ValueMember = nameof(Empresa.Id);
        // ToList yields a List<Empresa>, which is the DataSource type SelecionarCombo checks for.
        _cboEmitente.DataSource = _empresas.Listar().ToList();

        _cboCliente.DisplayMember = nameof(Cliente.RazaoSocial);
        _cboCliente.ValueMember = nameof(Cliente.Id);
        _cboCliente.DataSource = _clientes.Listar().ToList();
        _carregando = false;
    }

    private void CarregarFatura()
    {
        _carregando = true;
        // Dates are stored as strings; an empty or unparseable emission date falls back to today.
        _data.Value = DateTime.TryParse(_fatura.DataEmissao, out var dEmi) ? dEmi : DateTime.Today;
        // A due date is shown only when the invoice flags one and its string parses; otherwise the
        // picker stays unchecked.
        if (_fatura.TemVencimento && DateTime.TryParse(_fatura.Vencimento, out var dVen))
        {
            _vencimento.Checked = true;
            _vencimento.Value = dVen;
        }
        else _vencimento.Checked = false;
        _natureza.Text = string.IsNullOrWhiteSpace(_fatura.NaturezaOperacao) ? "LOCAÇÃO" : _fatura.NaturezaOperacao;
        _obra.Text = _fatura.Obra;
        // The value is capped at the control's maximum of 999 before assignment.
        _medicaoNum.Value = Math.Min(999, _fatura.MedicaoNumero);
        if (DateTime.TryParse(_fatura.PeriodoInicio, out var dPI)) { _periodoIni.Checked = true; _periodoIni.Value = dPI; } else _periodoIni.Checked = false;
        if (DateTime.TryParse(_fatura.PeriodoFim, out var dPF)) { _periodoFim.Checked = true; _periodoFim.Value = dPF; } else _periodoFim.Checked = false;
        _info.Text = _fatura.InformacoesComplementares;

        // An id of 0 means none is set, so the combo keeps whatever item the binding selected.
        if (_fatura.EmpresaId > 0) SelecionarCombo(_cboEmitente, _fatura.EmpresaId);
        if (_fatura.ClienteId > 0) SelecionarCombo(_cboCliente, _fatura.ClienteId);

        // For an existing invoice the stored number stays; for a new one the AtualizarNumero call
        // below replaces it with a preview.
        _numero.Text = _fatura.Numero;
        _itens.Clear();
        foreach (var item in _fatura.Itens) _itens.Add(item);
        _carregando = false;
        // Runs after _carregando is cleared, so for new invoices it really computes; existing
        // invoices return at its first check.
        AtualizarNumero();
        AtualizarTotal();
        AtualizarDias();
    }

    private static void SelecionarCombo(ComboBox cbo, int id)
    {
        // Only the list types set by CarregarCombos and NovoCliente are handled; any other
        // DataSource leaves the selection untouched.
        if (cbo.DataSource is not List<Empresa> && cbo.DataSource is not List<Cliente>) return;
        for (int i = 0; i < cbo.Items.Count; i++)
        {
            object item = cbo.Items[i];
            // Items of another type map to -1, which never matches a real id; if no item matches,
            // the current selection stays.
            int itemId = item is Empresa emp ? emp.Id : item is Cliente cli ? cli.Id : -1;
            if (itemId == id) { cbo.SelectedIndex = i; return; }
        }
    }

    private void AtualizarNumero()
    {
        if (_fatura.Id != 0) return; // fatura existente mantém o número
        // Without an emitter the dash placeholder is shown, which Salvar also treats as having no
        // number.
        if (_cboEmitente.SelectedItem is not Empresa emp) { _numero.Text = "—"; return; }
        // Only a preview: the sequence part is discarded here, and Salvar asks the repository
        // again when it persists a new invoice.
        var (_, numero) = _faturas.ProximoNumero(emp.Id, _data.Value.Year);
        _numero.Text = numero;
    }

    // ---------- Itens ----------

    private void AdicionarItem()
    {
        // The new item is appended last, so its row index is Count - 1; focus moves to its
        // description cell in edit mode.
        _itens.Add(new FaturaItem { Unidade = "DIÁRIA", Quantidade = 1, ValorUnitario = 0 });
        _grade.CurrentCell = _grade.Rows[_itens.Count - 1].Cells[0];
        _grade.BeginEdit(true);
    }

    private void AdicionarDoCatalogo()
    {
        using var f = new EquipamentosForm(true);
        if (f.ShowDialog(this) != DialogResult.OK || f.Selecionado is not { } eq) return;
        var item = new FaturaItem
        {
            Descricao = eq.Resumo,
            Unidade = eq.Unidade,
            Quantidade = 1,
            ValorUnitario = eq.ValorUnitario
        };
        // Computed before adding so the grand total below already includes this item.
        item.Recalcular();
        _itens.Add(item);
        AtualizarTotal();

        // Editar a quantidade direto, para o usuário definir quantas vezes será locado.
        int ultimo = _itens.Count - 1;
        // Column 2 is the quantity column, per the order in which ConstruirGradeItens adds the
        // columns.
        _grade.CurrentCell = _grade.Rows[ultimo].Cells[2];
        _grade.BeginEdit(true);
    }

    private void RemoverItem()
    {
        // Removes the item bound to the current row; with no current row nothing happens.
        if (_grade.CurrentRow?.DataBoundItem is FaturaItem item) { _itens.Remove(item); AtualizarTotal(); }
    }

    private void RecalcularLinha(int rowIndex)
    {
        // CellEndEdit can report a row index outside the list, which is ignored here.
        if (rowIndex < 0 || rowIndex >= _itens.Count) return;
        _itens[rowIndex].Recalcular();
        // Repaints the row so its read-only total cell shows the recalculated value.
        _grade.InvalidateRow(rowIndex);
    }

    private void AtualizarTotal()
    {
        // Sums the item totals as they stand; an empty list gives 0.
        double total = _itens.Sum(i => i.ValorTotal);
        _lblTotal.Text = Formatadores.MoedaRs(total);
    }

    // ---------- Cliente novo ----------

    private void NovoCliente()
    {
        using var f = new ClienteEditForm(null);
        if (f.ShowDialog(this) != DialogResult.OK) return;
        // The client is stored right away, independent of whether this invoice is ever saved.
        int novoId = _clientes.Inserir(f.Resultado!);
        _carregando = true;
        // The list is reloaded so the new client appears, then selected by the id the insert
        // returned.
        _cboCliente.DataSource = _clientes.Listar().ToList();
        _carregando = false;
        SelecionarCombo(_cboCliente, novoId);
    }

    // ---------- Salvar / PDF ----------

    private bool Salvar()
    {
        // Checks run in order: emitter, client, then the items; the first failure shows a warning
        // and stops.
        if (_cboEmitente.SelectedItem is not Empresa emp) { MessageBox.Show("Selecione o emitente (locadora).", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning); return false; }
        if (_cboCliente.SelectedItem is not Cliente cli) { MessageBox.Show("Selecione o cliente (locatário).", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning); return false; }
        // Commits the cell still being edited, so its value reaches the item before the count and
        // totals.
        _grade.EndEdit();
        if (_itens.Count == 0) { MessageBox.Show("Adicione pelo menos um item à locação.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning); return false; }

        _fatura.EmpresaId = emp.Id;
        _fatura.ClienteId = cli.Id;
        // Dates are written as yyyy-MM-dd; the year for numbering comes from the emission date.
        _fatura.DataEmissao = _data.Value.ToString("yyyy-MM-dd");
        _fatura.Ano = _data.Value.Year;
        _fatura.Vencimento = _vencimento.Checked ? _vencimento.Value.ToString("yyyy-MM-dd") : "";
        _fatura.Obra = _obra.Text.Trim();
        _fatura.NaturezaOperacao = string.IsNullOrWhiteSpace(_natureza.Text) ? "LOCAÇÃO" : _natureza.Text.Trim();
        // The measurement number becomes ordinal text, so 6 gives "6ª Medição" and 0 gives an
        // empty string.
        _fatura.Medicao = _medicaoNum.Value > 0 ? $"{(int)_medicaoNum.Value}ª Medição" : "";
        _fatura.PeriodoInicio = _periodoIni.Checked ? _periodoIni.Value.ToString("yyyy-MM-dd") : "";
        _fatura.PeriodoFim = _periodoFim.Checked ? _periodoFim.Value.ToString("yyyy-MM-dd") : "";
        _fatura.InformacoesComplementares = _info.Text.Trim();

        // New invoices always get a fresh number at save time, so the previewed number can differ;
        // saved ones are renumbered only if blank or the dash.
        if (string.IsNullOrWhiteSpace(_fatura.Numero) || _fatura.Numero == "—" || _fatura.Id == 0)
        {
            var (seq, numero) = _faturas.ProximoNumero(emp.Id, _fatura.Ano);
            _fatura.Sequencial = seq;
            _fatura.Numero = numero;
        }

        // Congela os dados do destinatário (cliente/locatário) na fatura.
        _fatura.DestNome = cli.RazaoSocial;
        _fatura.DestCpfCnpj = cli.CpfCnpj;
        _fatura.DestInscricaoEstadual = cli.InscricaoEstadual;
        // Blank parts are skipped, so "Rua A", "10" and an empty complement give "Rua A, 10".
        _fatura.DestEndereco = string.Join(", ", new[] { cli.Logradouro, cli.Numero, cli.Complemento }.Where(s => !string.IsNullOrWhiteSpace(s)));
        _fatura.DestBairro = cli.Bairro;
        _fatura.DestMunicipio = cli.Municipio;
        _fatura.DestUf = cli.Uf;
        _fatura.DestCep = cli.Cep;
        _fatura.DestTelefone = cli.Telefone;

        // Items are copied into a new list and all recalculated, so the stored totals match
        // quantity and unit price even without a CellEndEdit.
        _fatura.Itens = _itens.ToList();
        foreach (var it in _fatura.Itens) it.Recalcular();
        _fatura.ValorTotal = _fatura.Itens.Sum(i => i.ValorTotal);
        // The total in words is derived from the same recalculated total.
        _fatura.ValorPorExtenso = ValorPorExtenso.ComPrefixo(_fatura.ValorTotal);

        // Default legal text is used only when the invoice has none; any existing text is
        // preserved.
        if (string.IsNullOrWhiteSpace(_fatura.TextoLegal))
            _fatura.TextoLegal = "Demonstrativo de locação, conforme Lei 8.846 de 21/01/1994, artigo 1º parágrafo II. Operação não sujeita à emissão de Nota Fiscal de Serviços, vedada a cobrança do ISS.";

        // Keeping the returned Id makes later saves target this record and stops number previews;
        // the number and title are then refreshed.
        _fatura.Id = _faturas.Salvar(_fatura);
        _numero.Text = _fatura.Numero;
        Text = "Fatura " + _fatura.Numero;
        return true;
    }

    private void GerarPdf()
    {
        // The PDF is always built from freshly saved data; if validation fails, nothing is
        // generated.
        if (!Salvar()) return;
        // Salvar has already checked the emitter; this only obtains the Empresa passed to the PDF
        // writer.
        if (_cboEmitente.SelectedItem is not Empresa emp) return;
        try
        {
            var pasta = Path.Combine(Db.RaizDados, "Faturas");
            Directory.CreateDirectory(pasta);
            // The file name comes from the invoice number, inside a "Faturas" folder under the
            // data root.
            var caminho = Path.Combine(pasta, "Fatura_" + _fatura.Numero + ".pdf");
            FaturaPdf.Salvar(_fatura, emp, caminho);
            // UseShellExecute lets the system open the PDF with the default viewer.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(caminho) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Errors from the folder, the PDF writer or the viewer launch are reported here; the
            // invoice has already been saved by then.
            MessageBox.Show("Falha ao gerar o PDF:\n\n" + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
