/*
 * Wraps a borderless TextBox in a white bordered box with a label laid over it as a hint; each
 * text change toggles the hint and raises BuscaChanged, and Text reads and writes the inner box.
 */
namespace BravoDex.App.Ui;

/// <summary>Campo de busca com dica (placeholder) e o evento BuscaChanged a cada mudança do texto.</summary>
public sealed class SearchBox : UserControl
{
    private readonly TextBox _caixa = new() { BorderStyle = BorderStyle.None, Font = UiTheme.Base };
    private readonly Label _dica = new() { ForeColor = UiTheme.Sub, Font = UiTheme.Base, AutoSize = true, Cursor = Cursors.IBeam };

    public event EventHandler? BuscaChanged;

    public SearchBox()
    {
        BackColor = Color.White;
        Height = 36;
        Padding = new Padding(10, 8, 10, 4);
        _caixa.Dock = DockStyle.Fill;
        _caixa.TextChanged += (_, _) =>
        {
            // The hint shows only while the box is empty, so setting Text to "" in code brings it
            // back.
            _dica.Visible = _caixa.TextLength == 0;
            BuscaChanged?.Invoke(this, EventArgs.Empty);
        };
        _dica.Location = new Point(12, 8);
        _dica.Click += (_, _) => _caixa.Focus();
        Controls.Add(_dica);
        Controls.Add(_caixa);
        // Brought to front so the label sits above the docked text box, where its click handler
        // can move focus into the box.
        _dica.BringToFront();
        Paint += (_, e) => { using var p = new Pen(UiTheme.Borda); e.Graphics.DrawRectangle(p, 0, 0, Width - 1, Height - 1); };
    }

    /// <summary>Texto mostrado enquanto o campo está vazio.</summary>
    public string Dica
    {
        get => _dica.Text;
        set => _dica.Text = value;
    }

#pragma warning disable CS8765 // o texto da caixa nunca é nulo
    public override string Text
    {
        get => _caixa.Text;
        set => _caixa.Text = value;
    }
#pragma warning restore CS8765
}
