/*
 * Edit dialog for an issuer (Empresa). Like the client form, it copies its fields into the object
 * it received only on a validated Salvar and exposes that object as Resultado. A CNPJ lookup can
 * fill the address boxes tagged with a lookup field name, and a file chooser fills the logo path
 * box. The PIX key and bank details are kept for printing on invoices.
 */
using BravoDex.App.Ui;
using BravoDex.Core.Models;

namespace BravoDex.App;

/// <summary>Cadastro de um emitente (locadora): todos os campos, logotipo, PIX e dados bancários da fatura.</summary>
public sealed class EmpresaEditForm : EdicaoForm
{
    private readonly Empresa _e;
    private readonly TextBox _razao;
    public Empresa? Resultado { get; private set; }

    public EmpresaEditForm(Empresa? empresa) : base(empresa is null ? "Novo Emitente" : "Editar Emitente", new Size(780, 600))
    {
        _e = empresa ?? new Empresa();
        var cnpj = Texto("CNPJ", _e.Cnpj, v => _e.Cnpj = v, 180);
        BotaoBuscarCnpj(cnpj);
        _razao = Texto("Razão social *", _e.RazaoSocial, v => _e.RazaoSocial = v, 420, nameof(Empresa.RazaoSocial));
        Texto("Nome fantasia", _e.NomeFantasia, v => _e.NomeFantasia = v, 320, "NomeFantasia");
        Texto("Inscrição estadual", _e.InscricaoEstadual, v => _e.InscricaoEstadual = v, 180);
        Texto("Representante legal", _e.RepresentanteLegal, v => _e.RepresentanteLegal = v, 300);
        Texto("Logradouro", _e.Logradouro, v => _e.Logradouro = v, 380, nameof(Empresa.Logradouro));
        Texto("Número", _e.Numero, v => _e.Numero = v, 90, nameof(Empresa.Numero));
        Texto("Complemento", _e.Complemento, v => _e.Complemento = v, 180, nameof(Empresa.Complemento));
        Texto("Bairro", _e.Bairro, v => _e.Bairro = v, 220, nameof(Empresa.Bairro));
        Texto("Cód. município (IBGE)", _e.CodigoMunicipio, v => _e.CodigoMunicipio = v, 150);
        Texto("Município", _e.Municipio, v => _e.Municipio = v, 220, nameof(Empresa.Municipio));
        Texto("UF", _e.Uf, v => _e.Uf = v.ToUpperInvariant(), 50, nameof(Empresa.Uf));
        Texto("CEP", _e.Cep, v => _e.Cep = v, 110, nameof(Empresa.Cep));
        Texto("Telefone", _e.Telefone, v => _e.Telefone = v, 160, nameof(Empresa.Telefone));
        Texto("E-mail", _e.Email, v => _e.Email = v, 260, nameof(Empresa.Email));
        Texto("Chave PIX (sai na fatura)", _e.ChavePix, v => _e.ChavePix = v, 300);
        // Two lines make the box 44 px tall (22 px per line), and its field panel grows to match.
        Texto("Dados bancários (sai na fatura)", _e.DadosBancarios, v => _e.DadosBancarios = v, 420, linhas: 2);
        var logo = Texto("Logotipo (imagem)", _e.LogoPath, v => _e.LogoPath = v, 520);
        var escolher = UiTheme.BotaoPequeno("Escolher…");
        escolher.Size = new Size(130, 30);
        escolher.Padding = Padding.Empty; // no Mono o preenchimento de 4 px não deixa altura para o texto
        // The 20 px top margin matches the label height in UiTheme.Campo, so the button lines up
        // with the logo box it follows in the flow.
        escolher.Margin = new Padding(0, 20, 14, 8);
        escolher.Click += (_, _) =>
        {
            using var dlg = new OpenFileDialog { Title = "Logotipo do emitente", Filter = "Imagens (*.png;*.jpg;*.jpeg;*.bmp)|*.png;*.jpg;*.jpeg;*.bmp|Todos (*.*)|*.*" };
            // Only the box text changes here. The path reaches _e.LogoPath when Salvar runs, and a
            // cancelled file dialog leaves the box as it was.
            if (dlg.ShowDialog(this) == DialogResult.OK) logo.Text = dlg.FileName;
        };
        Campos.Controls.Add(escolher);
    }

    protected override bool Validar() => Exigir(_razao, "a razão social");

    protected override void Confirmar() => Resultado = _e;
}
