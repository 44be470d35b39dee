using BravoDex.App.Ui;
using BravoDex.Core.Data;
using BravoDex.Core.Models;

namespace BravoDex.App;

/// <summary>Cadastros → Clientes (locatários).</summary>
public sealed class ClientesForm : CadastroForm<Cliente>
{
    private readonly ClienteRepositorio _repo = new();

    public ClientesForm() : base("Clientes (Locatários)", "um cliente",
        ("Razão social / Nome", nameof(Cliente.RazaoSocial), 40), ("Nome fantasia", nameof(Cliente.Fantasia), 25),
        ("CNPJ / CPF", nameof(Cliente.CpfCnpj), 20), ("Município", nameof(Cliente.Municipio), 20))
    { }

    protected override IReadOnlyList<Cliente> Listar(string filtro) => _repo.Listar(filtro);

    protected override bool Editar(Cliente? item)
    {
        // Relê do banco: cancelar o diálogo não mexe no objeto da lista.
        using var dlg = new ClienteEditForm(item is null ? null : _repo.ObterPorId(item.Id));
        if (dlg.ShowDialog(this) != DialogResult.OK) return false;
        if (dlg.Resultado!.Id == 0) _repo.Inserir(dlg.Resultado);
        else _repo.Atualizar(dlg.Resultado);
        return true;
    }

    // As faturas guardam uma cópia dos dados do cliente; excluí-lo não as afeta.
    protected override void Excluir(Cliente item) => _repo.Excluir(item.Id);

    protected override string Nome(Cliente item) => item.RazaoSocial;
}
