/*
 * Reads and writes Equipamentos rows with Dapper, one connection per call through Db.Abrir,
 * disposed on return. Columns map to Equipamento by name.
 */
using Dapper;
using BravoDex.Core.Models;

namespace BravoDex.Core.Data;

public sealed class EquipamentoRepositorio
{
    private const string Colunas =
        "Id, Descricao, Unidade, ValorUnitario, Marca, Identificacao, Observacao, CriadoEm";

    public IReadOnlyList<Equipamento> Listar(string? filtro = null)
    {
        using var con = Db.Abrir();
        var sql = $"SELECT {Colunas} FROM Equipamentos";
        object? args = null;
        if (!string.IsNullOrWhiteSpace(filtro))
        {
            sql += " WHERE Descricao LIKE @f OR Marca LIKE @f OR Identificacao LIKE @f";
            // Blank filter lists everything. Otherwise "%text%" matches inside the description,
            // brand or identification.
            args = new { f = $"%{filtro.Trim()}%" };
        }
        sql += " ORDER BY Descricao COLLATE NOCASE";
        return con.Query<Equipamento>(sql, args).AsList();
    }

    public Equipamento? ObterPorId(int id)
    {
        using var con = Db.Abrir();
        // Null when the id does not exist.
        return con.QuerySingleOrDefault<Equipamento>(
            $"SELECT {Colunas} FROM Equipamentos WHERE Id = @id", new { id });
    }

    public int Inserir(Equipamento e)
    {
        using var con = Db.Abrir();
        const string sql = """
            INSERT INTO Equipamentos (Descricao, Unidade, ValorUnitario, Marca, Identificacao, Observacao)
            VALUES (@Descricao, @Unidade, @ValorUnitario, @Marca, @Identificacao, @Observacao);
            SELECT last_insert_rowid();
            """;
        // Returns the new row's Id, which the caller must copy into e if it needs it; CriadoEm
        // comes from the table default.
        return con.ExecuteScalar<int>(sql, e);
    }

    public void Atualizar(Equipamento e)
    {
        using var con = Db.Abrir();
        const string sql = """
            UPDATE Equipamentos SET
              Descricao=@Descricao, Unidade=@Unidade, ValorUnitario=@ValorUnitario,
              Marca=@Marca, Identificacao=@Identificacao, Observacao=@Observacao
            WHERE Id=@Id;
            """;
        con.Execute(sql, e);
    }

    public void Excluir(int id)
    {
        using var con = Db.Abrir();
        // No table in the schema references Equipamentos, so this delete is never blocked by
        // foreign keys.
        con.Execute("DELETE FROM Equipamentos WHERE Id = @id", new { id });
    }

    public int Contar()
    {
        using var con = Db.Abrir();
        return con.ExecuteScalar<int>("SELECT COUNT(*) FROM Equipamentos");
    }
}
