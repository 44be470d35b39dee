/*
 * Edit dialog for a client that writes each field back into the Cliente it received, or into a new
 * one, only when Salvar passes validation. Resultado is that same object.
 */
using BravoDex.App.Ui;
using BravoDex.Core.Models;

namespace BravoDex.App;

/// <summary>Cadastro de um cliente (locatário), pessoa jurídica ou física.</summary>
public sealed class ClienteEditForm : EdicaoForm
{
    private readonly Cliente _c;
    private readonly TextBox _razao;
    public Cliente? Resultado { get; private set; }

    public ClienteEditForm(Cliente? cliente) : base(cliente is null ? "Novo Cliente" : "Editar Cliente", new Size(780, 480))
    {
        _c = cliente ?? new Cliente();
        // Only a stored "F" shows as "F - Física"; anything else shows as "J - Jurídica". The list
        // is not free, and saving keeps just the first character, so "F - Física" is stored as F.
        Opcoes("Tipo de pessoa", _c.TipoPessoa == "F" ? "F - Física" : "J - Jurídica", v => _c.TipoPessoa = v[..1], 150, false,
            "J - Jurídica", "F - Física");
        var doc = Texto("CNPJ / CPF", _c.CpfCnpj, v => _c.CpfCnpj = v, 180);
        BotaoBuscarCnpj(doc);
        // The last argument keys this box for the CNPJ lookup by the lookup's own field name.
        // Fantasia below uses the literal NomeFantasia because the Cliente property has a
        // different name.
        _razao = Texto("Razão social / Nome *", _c.RazaoSocial, v => _c.RazaoSocial = v, 420, nameof(Cliente.RazaoSocial));
        Texto("Nome fantasia", _c.Fantasia, v => _c.Fantasia = v, 320, "NomeFantasia");
        Texto("Inscrição estadual", _c.InscricaoEstadual, v => _c.InscricaoEstadual = v, 180);
        Texto("Representante legal", _c.RepresentanteLegal, v => _c.RepresentanteLegal = v, 300);
        Texto("Logradouro", _c.Logradouro, v => _c.Logradouro = v, 380, nameof(Cliente.Logradouro));
        Texto("Número", _c.Numero, v => _c.Numero = v, 90, nameof(Cliente.Numero));
        Texto("Complemento", _c.Complemento, v => _c.Complemento = v, 180, nameof(Cliente.Complemento));
        Texto("Bairro", _c.Bairro, v => _c.Bairro = v, 220, nameof(Cliente.Bairro));
        Texto("Cód. município (IBGE)", _c.CodMunicipio, v => _c.CodMunicipio = v, 150);
        Texto("Município", _c.Municipio, v => _c.Municipio = v, 220, nameof(Cliente.Municipio));
        // The value is stored upper-cased, so "sp" is saved as SP.
        Texto("UF", _c.Uf, v => _c.Uf = v.ToUpperInvariant(), 50, nameof(Cliente.Uf));
        Texto("CEP", _c.Cep, v => _c.Cep = v, 110, nameof(Cliente.Cep));
        Texto("Telefone", _c.Telefone, v => _c.Telefone = v, 160, nameof(Cliente.Telefone));
        Texto("E-mail", _c.Email, v => _c.Email = v, 260, nameof(Cliente.Email));
    }

    protected override bool Validar() => Exigir(_razao, "a razão social ou o nome");

    protected override void Confirmar() => Resultado = _c;
}
