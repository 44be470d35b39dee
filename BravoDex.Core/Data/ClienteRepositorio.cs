using Dapper;
using BravoDex.Core.Models;

namespace BravoDex.Core.Data;

/// <summary>
/// Every method opens and disposes its own connection, so nothing here shares a transaction.
/// </summary>
public sealed class ClienteRepositorio
{
    /// <summary>
    /// Order and names must match Cliente's properties for Dapper; CriadoEm comes only from the
    /// database default.
    /// </summary>
    private const string Colunas =
        "Id, TipoPessoa, CpfCnpj, InscricaoEstadual, RazaoSocial, Fantasia, RepresentanteLegal, Logradouro, Numero, Complemento, Bairro, CodMunicipio, Municipio, Cep, Uf, Telefone, Email, CriadoEm";

    public IReadOnlyList<Cliente> Listar(string? filtro = null)
    {
        using var con = Db.Abrir();
        var sql = $"SELECT {Colunas} FROM Clientes";
        object? args = null;
        // Null, empty or whitespace filters list every client.
        if (!string.IsNullOrWhiteSpace(filtro))
        {
            sql += " WHERE RazaoSocial LIKE @f OR Fantasia LIKE @f OR CpfCnpj LIKE @f";
            args = new { f = $"%{filtro.Trim()}%" };
        }
        sql += " ORDER BY RazaoSocial COLLATE NOCASE";
        return con.Query<Cliente>(sql, args).AsList();
    }

    public Cliente? ObterPorId(int id)
    {
        using var con = Db.Abrir();
        return con.QuerySingleOrDefault<Cliente>(
            $"SELECT {Colunas} FROM Clientes WHERE Id = @id", new { id });
    }

    /// <summary>
    /// Id and CriadoEm are left to the database; returns the new rowid.
    /// </summary>
    public int Inserir(Cliente c)
    {
        using var con = Db.Abrir();
        const string sql = """
            INSERT INTO Clientes
             (TipoPessoa, CpfCnpj, InscricaoEstadual, RazaoSocial, Fantasia, RepresentanteLegal,
              Logradouro, Numero, Complemento, Bairro, CodMunicipio, Municipio, Cep, Uf, Telefone, Email)
            VALUES
             (@TipoPessoa, @CpfCnpj, @InscricaoEstadual, @RazaoSocial, @Fantasia, @RepresentanteLegal,
              @Logradouro, @Numero, @Complemento, @Bairro, @CodMunicipio, @Municipio, @Cep, @Uf, @Telefone, @Email);
            SELECT last_insert_rowid();
            """;
        return con.ExecuteScalar<int>(sql, c);
    }

    /// <summary>
    /// Matches on Id; an unknown Id updates no rows without raising an error.
    /// </summary>
    public void Atualizar(Cliente c)
    {
        using var con = Db.Abrir();
        const string sql = """
            UPDATE Clientes SET
              TipoPessoa=@TipoPessoa, CpfCnpj=@CpfCnpj, InscricaoEstadual=@InscricaoEstadual, RazaoSocial=@RazaoSocial,
              Fantasia=@Fantasia, RepresentanteLegal=@RepresentanteLegal, Logradouro=@Logradouro, Numero=@Numero,
              Complemento=@Complemento, Bairro=@Bairro, CodMunicipio=@CodMunicipio, Municipio=@Municipio, Cep=@Cep,
              Uf=@Uf, Telefone=@Telefone, Email=@Email
            WHERE Id=@Id;
            """;
        con.Execute(sql, c);
    }

    /// <summary>
    /// Invoices keep a frozen copy of the client's data and Faturas.ClienteId has no foreign key,
    /// so deleting a client leaves its invoices intact.
    /// </summary>
    public void Excluir(int id)
    {
        using var con = Db.Abrir();
        con.Execute("DELETE FROM Clientes WHERE Id = @id", new { id });
    }

    public int Contar()
    {
        using var con = Db.Abrir();
        return con.ExecuteScalar<int>("SELECT COUNT(*) FROM Clientes");
    }
}
