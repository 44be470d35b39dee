/*
 * Issuer list built on CadastroForm. It lists through EmpresaRepositorio using the search text as
 * the filter. It edits a fresh copy read from the database and then inserts or updates it, and it
 * deletes by Id.
 */
using BravoDex.App.Ui;
using BravoDex.Core.Data;
using BravoDex.Core.Models;
using Microsoft.Data.Sqlite;

namespace BravoDex.App;

/// <summary>Cadastros → Emitentes (locadoras).</summary>
public sealed class EmpresasForm : CadastroForm<Empresa>
{
    private readonly EmpresaRepositorio _repo = new();

    /// <summary>
    /// Columns bind by property name, so DocumentoFormatado and CidadeUf must stay readable
    /// properties of Empresa.
    /// </summary>
    public EmpresasForm() : base("Emitentes (Locadoras)", "um emitente",
        ("Razão social", nameof(Empresa.RazaoSocial), 40), ("Nome fantasia", nameof(Empresa.NomeFantasia), 25),
        ("CNPJ", nameof(Empresa.DocumentoFormatado), 20), ("Cidade", nameof(Empresa.CidadeUf), 20))
    { }

    protected override IReadOnlyList<Empresa> Listar(string filtro) => _repo.Listar(filtro);

    protected override bool Editar(Empresa? item)
    {
        // Relê do banco: cancelar o diálogo não mexe no objeto da lista.
        using var dlg = new EmpresaEditForm(item is null ? null : _repo.ObterPorId(item.Id));
        if (dlg.ShowDialog(this) != DialogResult.OK) return false;
        // Id 0 marks an issuer not yet saved, so it is inserted; any other Id is updated.
        if (dlg.Resultado!.Id == 0) _repo.Inserir(dlg.Resultado);
        else _repo.Atualizar(dlg.Resultado);
        return true;
    }

    protected override void Excluir(Empresa item)
    {
        try
        {
            // After the warning the base list still reloads, and the issuer appears unchanged.
            _repo.Excluir(item.Id);
        }
        catch (SqliteException)
        {
            // A chave estrangeira de Faturas.EmpresaId recusa a exclusão.
            MessageBox.Show(this, $"\"{item.RazaoSocial}\" tem faturas emitidas e não pode ser excluído.",
                "Exclusão recusada", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    protected override string Nome(Empresa item) => item.RazaoSocial;
}
