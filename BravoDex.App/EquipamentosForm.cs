/*
 * Shows the equipment records from EquipamentoRepositorio in a grid, filtered by the search box
 * text, and lets the user add, edit or delete them. Each save, delete or search change ends in
 * Recarregar, which rebinds the grid to a fresh list from the repository. When built with seletor
 * true, the form adds a Select button, and a double-click picks the current row instead of editing
 * it. Picking stores the item in Selecionado, sets DialogResult to OK and closes the form, so a
 * caller using ShowDialog can read Selecionado afterwards.
 */
using BravoDex.App.Ui;
using BravoDex.Core.Data;
using BravoDex.Core.Models;

namespace BravoDex.App;

/// <summary>
/// Catálogo de equipamentos (itens locáveis). Pode funcionar como seletor
/// — abre para escolher um item e devolve em Selecionado ao invés de editar.
/// </summary>
public sealed class EquipamentosForm : Form
{
    /// <summary>
    /// Set once in the constructor; it decides whether the Select button exists, which button gets
    /// primary colors, and what a double-click does.
    /// </summary>
    private readonly bool _seletor;
    /// <summary>
    /// Stays null unless Escolher ran; it then holds the object bound to the chosen grid row.
    /// </summary>
    public Equipamento? Selecionado { get; private set; }

    private readonly EquipamentoRepositorio _repo = new();
    private readonly DataGridView _grade = new();
    private readonly Ui.SearchBox _busca = new();

    public EquipamentosForm(bool seletor = false)
    {
        _seletor = seletor;
        // Text is set before ConstruirCorpo runs because the title label copies Text at build
        // time.
        Text = seletor ? "Escolher Item Locado" : "Itens Locados (Catálogo)";
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(820, 540);
        BackColor = UiTheme.Fundo;
        Font = UiTheme.Base;
        Controls.Add(ConstruirCorpo());
        // The first load uses whatever text the SearchBox starts with.
        Recarregar();
    }

    private Control ConstruirCorpo()
    {
        // Three rows: a 40 px title, a 50 px toolbar, and the grid taking all remaining height.
        var corpo = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(18) };
        corpo.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
        corpo.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
        corpo.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

        corpo.Controls.Add(new Label
        {
            Text = Text,
            Font = UiTheme.TituloFonte,
            ForeColor = UiTheme.Texto,
            AutoSize = true
        }, 0, 0);

        corpo.Controls.Add(ConstruirBarra(), 0, 1);
        corpo.Controls.Add(ConstruirGrade(), 0, 2);
        return corpo;
    }

    private Control ConstruirBarra()
    {
        var painel = new FlowLayoutPanel
        {
            Dock = DockStyle.Fill,
            WrapContents = false,
        };

        // In selector mode Select comes first in primary color, and Novo below switches to the
        // white secondary look, so only one button is primary.
        if (_seletor)
        {
            var btnSel = Botao("Selecionar", "selecionar", "✅", UiTheme.Primaria, Color.White);
            btnSel.Click += (_, _) => Escolher();
            painel.Controls.Add(btnSel);
        }

        var btnNovo = Botao("Novo", "novo", "➕",
            _seletor ? Color.White : UiTheme.Primaria,
            _seletor ? UiTheme.Texto : Color.White);
        btnNovo.Click += (_, _) => Editar(null);
        var btnEditar = Botao("Editar", "editar", "✏\uFE0F", Color.White, UiTheme.Texto);
        btnEditar.Click += (_, _) => EditarSelecionado();
        var btnExcluir = Botao("Excluir", "excluir", "🗑\uFE0F", Color.White, UiTheme.Vermelho);
        btnExcluir.Click += (_, _) => ExcluirSelecionado();

        _busca.Size = new Size(260, 36);
        _busca.Margin = new Padding(20, 6, 6, 0);
        _busca.Dica = "Buscar item…";
        _busca.BuscaChanged += (_, _) => Recarregar();
        painel.Controls.Add(btnNovo);
        painel.Controls.Add(btnEditar);
        painel.Controls.Add(btnExcluir);
        painel.Controls.Add(_busca);
        return painel;
    }

    private Button Botao(string texto, string slug, string emoji, Color fundo, Color frente)
    {
        // Passing Color.White is what selects the secondary style; any other color makes a primary
        // button in that color.
        var b = fundo == Color.White ? UiTheme.BotaoSecundario(texto) : UiTheme.BotaoPrimario(texto, fundo);
        UiTheme.ComIcone(b, slug, emoji, 18, frente);
        b.AutoSize = true;
        b.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // Keeps every button at least 104 by 40 even though GrowAndShrink lets it shrink to its
        // content.
        b.MinimumSize = new Size(104, 40);
        b.Margin = new Padding(0, 4, 8, 0);
        return b;
    }

    private Control ConstruirGrade()
    {
        UiTheme.EstilizarGrade(_grade);
        _grade.Dock = DockStyle.Fill;
        // Only the five columns below are shown; each DataPropertyName must match an Equipamento
        // property, and the value shown is the preformatted ValorFormatado text.
        _grade.AutoGenerateColumns = false;
        // After the fixed 110 and 130 px columns, the leftover width is split 50:25:25 among
        // Descrição, Marca and Identificação.
        _grade.Columns.Add(new DataGridViewTextBoxColumn
        { HeaderText = "Descrição", DataPropertyName = "Descricao", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 50 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
        { HeaderText = "Unidade", DataPropertyName = "Unidade", Width = 110 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
        {
            HeaderText = "Valor",
            DataPropertyName = "ValorFormatado",
            Width = 130,
            DefaultCellStyle = new DataGridViewCellStyle { Alignment = DataGridViewContentAlignment.MiddleRight, Font = UiTheme.Negrito }
        });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
        { HeaderText = "Marca", DataPropertyName = "Marca", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 25 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
        { HeaderText = "Identificação", DataPropertyName = "Identificacao", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 25 });
        _grade.CellDoubleClick += (_, e) =>
        {
            // RowIndex is -1 for the header row, so double-clicking a header does not pick or edit
            // the current row.
            if (e.RowIndex < 0) return;
            if (_seletor) Escolher();
            else EditarSelecionado();
        };
        return _grade;
    }

    private void Recarregar()
    {
        var lista = _repo.Listar(_busca.Text);
        _grade.DataSource = null;
        // The grid is bound to a list built from the query, so it shows only what the repository
        // returned at this moment.
        _grade.DataSource = lista.ToList();
    }

    /// <summary>
    /// Returns null when the grid has no current row or when the bound item is not an Equipamento.
    /// </summary>
    private Equipamento? Atual() => _grade.CurrentRow?.DataBoundItem as Equipamento;

    private void Escolher()
    {
        var eq = Atual();
        if (eq is null)
        {
            MessageBox.Show("Selecione um item.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        Selecionado = eq;
        DialogResult = DialogResult.OK;
        Close();
    }

    private void EditarSelecionado()
    {
        var eq = Atual();
        if (eq is null)
        {
            MessageBox.Show("Selecione um item.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        Editar(eq);
    }

    private void Editar(Equipamento? eq)
    {
        // For an edit, the record is read again by Id, so the dialog gets the repository's copy
        // rather than the grid row; null opens an empty form for a new item.
        using var dlg = new EquipamentoEditForm(eq is null ? null : _repo.ObterPorId(eq.Id));
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        var item = dlg.Resultado!;
        // An Id of 0 marks a record not yet stored, so it is inserted; any other Id updates the
        // existing record.
        if (item.Id == 0) _repo.Inserir(item);
        else _repo.Atualizar(item);
        Recarregar();
    }

    private void ExcluirSelecionado()
    {
        var eq = Atual();
        if (eq is null)
        {
            MessageBox.Show("Selecione um item.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Deletion goes ahead only when the user answers Yes to the prompt naming the item.
        var r = MessageBox.Show($"Excluir o item \"{eq.Descricao}\"?", "Confirmar", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (r != DialogResult.Yes) return;
        _repo.Excluir(eq.Id);
        Recarregar();
    }
}
