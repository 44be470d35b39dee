/*
 * Shared look for the application: fixed colors and fonts, plus factory methods that create and
 * style buttons, text boxes, labelled field panels, read-only grids and fixed-size dialogs. Each
 * factory returns a new control, while the Color and Font fields are single shared instances.
 * Buttons build on each other: BotaoPequeno starts from BotaoSecundario, which starts from the
 * private Botao, and ComIcone can be applied to any of them.
 */
namespace BravoDex.App.Ui;

/// <summary>Cores, fontes e fábricas de controles comuns a todas as telas.</summary>
public static class UiTheme
{
    public static readonly Color Fundo = Color.FromArgb(243, 246, 250);
    public static readonly Color Texto = Color.FromArgb(30, 41, 59);
    public static readonly Color Sub = Color.FromArgb(100, 116, 139);
    public static readonly Color Primaria = Color.FromArgb(37, 99, 235);
    public static readonly Color Verde = Color.FromArgb(22, 163, 74);
    public static readonly Color Vermelho = Color.FromArgb(220, 38, 38);
    public static readonly Color Borda = Color.FromArgb(226, 232, 240);

    public static readonly Font Base = new("Segoe UI", 10f);
    public static readonly Font Negrito = new("Segoe UI", 10f, FontStyle.Bold);
    public static readonly Font TituloFonte = new("Segoe UI Semibold", 16f, FontStyle.Bold);

    public static Button BotaoPrimario(string texto, Color? cor = null)
    {
        // Primary buttons have no border, and their fill defaults to Primaria.
        var b = Botao(texto, cor ?? Primaria, Color.White);
        b.FlatAppearance.BorderSize = 0;
        return b;
    }

    public static Button BotaoSecundario(string texto)
    {
        var b = Botao(texto, Color.White, Texto);
        b.FlatAppearance.BorderColor = Borda;
        return b;
    }

    /// <summary>Botão compacto; quem chama define a posição e o tamanho.</summary>
    public static Button BotaoPequeno(string texto)
    {
        var b = BotaoSecundario(texto);
        // Turning off AutoSize and the 110×40 minimum lets the size the caller assigns stick, and
        // the regular font replaces bold.
        b.AutoSize = false;
        b.MinimumSize = Size.Empty;
        b.Font = Base;
        return b;
    }

    /// <summary>
    /// UseVisualStyleBackColor set to false is what lets BackColor show. AutoSize with
    /// GrowAndShrink fits the button to its text, but never below 110×40.
    /// </summary>
    private static Button Botao(string texto, Color fundo, Color frente) => new()
    {
        Text = texto, BackColor = fundo, ForeColor = frente, Font = Negrito, FlatStyle = FlatStyle.Flat,
        Cursor = Cursors.Hand, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
        MinimumSize = new Size(110, 40), Padding = new Padding(10, 4, 10, 4), UseVisualStyleBackColor = false,
    };

    /// <summary>Põe o ícone à esquerda do texto; a cor, quando dada, vale para o texto.</summary>
    public static Button ComIcone(Button b, string slug, string emoji, int tamanho = 16, Color? cor = null)
    {
        b.Image = Icones.Obter(slug, emoji, tamanho);
        b.ImageAlign = ContentAlignment.MiddleLeft;
        b.TextImageRelation = TextImageRelation.ImageBeforeText;
        // Without a color, the button keeps its current ForeColor.
        if (cor is { } c) b.ForeColor = c;
        return b;
    }

    /// <summary>Grade de leitura: linha inteira selecionada e sem edição; quem precisa editar muda o EditMode.</summary>
    public static void EstilizarGrade(DataGridView g)
    {
        g.BackgroundColor = Color.White;
        g.BorderStyle = BorderStyle.None;
        g.GridColor = Borda;
        g.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
        g.RowHeadersVisible = false;
        g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
        g.MultiSelect = false;
        g.AllowUserToAddRows = false;
        g.AllowUserToDeleteRows = false;
        g.AllowUserToResizeRows = false;
        // EditProgrammatically stops the user from editing cells by typing or clicking.
        g.EditMode = DataGridViewEditMode.EditProgrammatically;
        // The header colors set below only take effect with header visual styles disabled. The
        // header's selection colors equal its normal ones, so a header never looks highlighted.
        g.EnableHeadersVisualStyles = false;
        g.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
        g.ColumnHeadersHeight = 36;
        g.ColumnHeadersDefaultCellStyle = new DataGridViewCellStyle
        {
            BackColor = Fundo, ForeColor = Sub, Font = Negrito, SelectionBackColor = Fundo, SelectionForeColor = Sub,
        };
        g.RowTemplate.Height = 32;
        g.DefaultCellStyle = new DataGridViewCellStyle
        {
            Font = Base, ForeColor = Texto, BackColor = Color.White,
            SelectionBackColor = Color.FromArgb(219, 234, 254), SelectionForeColor = Texto,
        };
    }

    /// <summary>Diálogo de tamanho fixo, centralizado sobre a janela que o abre.</summary>
    public static void Dialogo(Form f, string titulo, Size tamanho)
    {
        f.Text = titulo;
        // A form that must centre on the screen has to set StartPosition after this call, as
        // AtivacaoForm does.
        f.StartPosition = FormStartPosition.CenterParent;
        f.FormBorderStyle = FormBorderStyle.FixedDialog;
        f.MaximizeBox = f.MinimizeBox = false;
        f.ClientSize = tamanho;
        f.BackColor = Fundo;
        f.Font = Base;
        f.Icon = Recursos.IconeJanela();
    }

    public static TextBox Caixa(int largura = 200) =>
        new() { Font = Base, Width = largura, BorderStyle = BorderStyle.FixedSingle };

    /// <summary>Rótulo em cima, controle embaixo, na largura dada.</summary>
    public static Control Campo(string rotulo, Control controle, int largura)
    {
        // The label sits at y 0 and the control at y 20, and the panel is 26 px taller than the
        // control; a two-line box 44 px tall gives a panel 70 px tall. The extra 4 px of width
        // absorb the control's x offset of 2.
        var p = new Panel { Width = largura + 4, Height = controle.Height + 26, Margin = new Padding(0, 0, 14, 8) };
        p.Controls.Add(RotuloCampo(rotulo));
        controle.SetBounds(2, 20, largura, controle.Height);
        p.Controls.Add(controle);
        return p;
    }

    public static Label RotuloCampo(string texto) =>
        new() { Text = texto, Font = new Font("Segoe UI", 9f), ForeColor = Sub, AutoSize = true, Location = new Point(0, 0) };
}
