/*
 * Generic list screen for a cadastro: a title, a toolbar with Novo, Editar, Excluir and a search
 * box, and a read-only grid bound to the items the subclass returns from Listar. Every change goes
 * through Recarregar, which queries again with the search text. It runs when the form loads, on
 * each search change, after a successful edit or insert, and after each confirmed delete.
 * Subclasses supply the columns, the edit dialog and the saving, the delete, and the name shown in
 * the delete prompt.
 */
namespace BravoDex.App.Ui;

/// <summary>
/// Lista de um cadastro com busca, Novo, Editar e Excluir (base de Emitentes e Clientes).
/// A tela concreta diz como listar, editar (diálogo + gravação) e excluir.
/// </summary>
public abstract class CadastroForm<T> : Form where T : class
{
    private readonly DataGridView _grade = new();
    private readonly SearchBox _busca = new();
    private readonly string _nomeItem;

    /// <param name="colunas">Título, propriedade e peso de cada coluna da grade.</param>
    protected CadastroForm(string titulo, string nomeItem, params (string Titulo, string Propriedade, int Peso)[] colunas)
    {
        _nomeItem = nomeItem;
        Text = titulo;
        StartPosition = FormStartPosition.CenterParent;
        ClientSize = new Size(900, 560);
        BackColor = UiTheme.Fundo;
        Font = UiTheme.Base;
        Icon = Recursos.IconeJanela();

        var corpo = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(18) };
        corpo.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
        corpo.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
        corpo.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        corpo.Controls.Add(new Label { Text = titulo, Font = UiTheme.TituloFonte, ForeColor = UiTheme.Texto, AutoSize = true }, 0, 0);

        var barra = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false };
        // Novo passes null to Editar and reloads only if Editar reports that something was saved.
        barra.Controls.Add(Botao(UiTheme.BotaoPrimario("Novo"), "novo", "➕", Color.White, () => { if (Editar(null)) Recarregar(); }));
        barra.Controls.Add(Botao(UiTheme.BotaoSecundario("Editar"), "editar", "✏️", UiTheme.Texto, EditarSelecionado));
        barra.Controls.Add(Botao(UiTheme.BotaoSecundario("Excluir"), "excluir", "🗑️", UiTheme.Vermelho, ExcluirSelecionado));
        _busca.Size = new Size(280, 36);
        _busca.Margin = new Padding(20, 6, 6, 0);
        _busca.Dica = "Buscar por nome ou CNPJ…";
        _busca.BuscaChanged += (_, _) => Recarregar();
        barra.Controls.Add(_busca);
        corpo.Controls.Add(barra, 0, 1);

        UiTheme.EstilizarGrade(_grade);
        _grade.Dock = DockStyle.Fill;
        _grade.AutoGenerateColumns = false;
        // With AutoGenerateColumns off, only these columns appear. Widths follow the weights, so
        // weights of 40, 25, 20 and 20 give the first column 40/105 of the fill width.
        foreach (var (t, p, peso) in colunas)
            _grade.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = t, DataPropertyName = p, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = peso });
        // RowIndex is -1 when the header is clicked, and that click is ignored.
        _grade.CellDoubleClick += (_, e) => { if (e.RowIndex >= 0) EditarSelecionado(); };
        corpo.Controls.Add(_grade, 0, 2);

        Controls.Add(corpo);
        Load += (_, _) => Recarregar();
    }

    private static Button Botao(Button b, string slug, string emoji, Color frente, Action aoClicar)
    {
        UiTheme.ComIcone(b, slug, emoji, 18, frente);
        // This overrides the 110 px minimum width set by UiTheme, so the three toolbar buttons are
        // slightly narrower.
        b.MinimumSize = new Size(104, 40);
        b.Margin = new Padding(0, 4, 8, 0);
        b.Click += (_, _) => aoClicar();
        return b;
    }

    protected abstract IReadOnlyList<T> Listar(string filtro);
    /// <summary>Abre o diálogo (null = novo) e grava; devolve se algo foi gravado.</summary>
    protected abstract bool Editar(T? item);
    protected abstract void Excluir(T item);
    protected abstract string Nome(T item);

    private void Recarregar()
    {
        // Clearing the source first makes the grid drop the old list before it binds the new one.
        _grade.DataSource = null;
        _grade.DataSource = Listar(_busca.Text).ToList();
    }

    private T? Atual()
    {
        // If there is no current row, or the row is not bound to a T, the "select one" prompt is
        // shown and the method returns null.
        if (_grade.CurrentRow?.DataBoundItem is T item) return item;
        MessageBox.Show($"Selecione {_nomeItem} na lista.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return null;
    }

    private void EditarSelecionado()
    {
        if (Atual() is { } item && Editar(item)) Recarregar();
    }

    private void ExcluirSelecionado()
    {
        if (Atual() is not { } item) return;
        if (MessageBox.Show($"Excluir \"{Nome(item)}\"?", "Confirmar", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        Excluir(item);
        Recarregar();
    }
}
