using BravoDex.Core.Servicos;

namespace BravoDex.App.Ui;

/// <summary>
/// Base dos diálogos de cadastro: campos em fluxo, Salvar e Cancelar embaixo. Cada campo guarda
/// como gravar o próprio valor, e só grava quando Salvar passa na validação.
/// </summary>
public abstract class EdicaoForm : Form
{
    protected readonly FlowLayoutPanel Campos = new() { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(18, 14, 8, 0) };
    private readonly List<Action> _gravar = new();
    /// <summary>Caixas preenchidas pela consulta de CNPJ, pelo nome do campo em DadosCnpj.</summary>
    private readonly Dictionary<string, TextBox> _porCampoCnpj = new();

    protected EdicaoForm(string titulo, Size tamanho)
    {
        UiTheme.Dialogo(this, titulo, tamanho);

        var rodape = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 62, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(0, 10, 12, 0) };
        var salvar = UiTheme.ComIcone(UiTheme.BotaoPrimario("Salvar"), "salvar", "💾", 18, Color.White);
        salvar.Click += (_, _) => Salvar();
        var cancelar = UiTheme.BotaoSecundario("Cancelar");
        cancelar.DialogResult = DialogResult.Cancel;
        rodape.Controls.Add(salvar);
        rodape.Controls.Add(cancelar);
        CancelButton = cancelar;
        Controls.Add(Campos);
        Controls.Add(rodape);
    }

    /// <summary>Campo de texto; o valor gravado vai sem espaços nas pontas.</summary>
    protected TextBox Texto(string rotulo, string valor, Action<string> gravar, int largura = 220, string? campoCnpj = null, int linhas = 1)
    {
        var t = UiTheme.Caixa(largura);
        if (linhas > 1) { t.Multiline = true; t.ScrollBars = ScrollBars.Vertical; t.Height = 22 * linhas; }
        t.Text = valor;
        Campos.Controls.Add(UiTheme.Campo(rotulo, t, largura));
        _gravar.Add(() => gravar(t.Text.Trim()));
        if (campoCnpj is not null) _porCampoCnpj[campoCnpj] = t;
        return t;
    }

    /// <summary>Lista de opções; o valor gravado é o texto escolhido (ou digitado, se livre).</summary>
    protected ComboBox Opcoes(string rotulo, string valor, Action<string> gravar, int largura, bool livre, params string[] opcoes)
    {
        var c = new ComboBox { Font = UiTheme.Base, DropDownStyle = livre ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList };
        c.Items.AddRange(opcoes);
        if (livre) c.Text = valor;
        else c.SelectedIndex = Math.Max(0, Array.FindIndex(opcoes, o => o.Equals(valor, StringComparison.OrdinalIgnoreCase)));
        Campos.Controls.Add(UiTheme.Campo(rotulo, c, largura));
        _gravar.Add(() => gravar(c.Text.Trim()));
        return c;
    }

    /// <summary>Controle de outro tipo: a tela adiciona o controle e diz como gravá-lo.</summary>
    protected void AoSalvar(Action gravar) => _gravar.Add(gravar);

    /// <summary>Botão "Buscar" que preenche as caixas marcadas com campoCnpj a partir do CNPJ digitado.</summary>
    protected Control BotaoBuscarCnpj(TextBox cnpj)
    {
        var b = UiTheme.ComIcone(UiTheme.BotaoPequeno("Buscar"), "buscar", "🔍");
        b.Size = new Size(100, 30);
        b.Margin = new Padding(0, 20, 14, 8);
        b.Click += async (_, _) =>
        {
            b.Enabled = false;
            Cursor = Cursors.WaitCursor;
            try
            {
                var d = await ConsultaCnpj.BuscarAsync(cnpj.Text);
                var valores = new Dictionary<string, string>
                {
                    [nameof(d.RazaoSocial)] = d.RazaoSocial, [nameof(d.NomeFantasia)] = d.NomeFantasia,
                    [nameof(d.Logradouro)] = d.Logradouro, [nameof(d.Numero)] = d.Numero,
                    [nameof(d.Complemento)] = d.Complemento, [nameof(d.Bairro)] = d.Bairro,
                    [nameof(d.Municipio)] = d.Municipio, [nameof(d.Uf)] = d.Uf, [nameof(d.Cep)] = d.Cep,
                    [nameof(d.Telefone)] = d.Telefone, [nameof(d.Email)] = d.Email,
                };
                // Só sobrescreve o que a consulta trouxe preenchido.
                foreach (var (campo, caixa) in _porCampoCnpj.Select(p => (p.Key, p.Value)))
                    if (valores.TryGetValue(campo, out var v) && !string.IsNullOrWhiteSpace(v)) caixa.Text = v;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Consulta de CNPJ", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                Cursor = Cursors.Default;
                b.Enabled = true;
            }
        };
        Campos.Controls.Add(b);
        return b;
    }

    /// <summary>Chamado antes de gravar; devolve false (e avisa) para manter o diálogo aberto.</summary>
    protected virtual bool Validar() => true;

    /// <summary>Depois de gravar os campos: a tela publica o Resultado.</summary>
    protected abstract void Confirmar();

    protected static bool Exigir(TextBox caixa, string nome)
    {
        if (!string.IsNullOrWhiteSpace(caixa.Text)) return true;
        MessageBox.Show($"Informe {nome}.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        caixa.Focus();
        return false;
    }

    private void Salvar()
    {
        if (!Validar()) return;
        _gravar.ForEach(g => g());
        Confirmar();
        DialogResult = DialogResult.OK;
        Close();
    }
}
