/*
 * Reads and writes Empresas rows with Dapper. Each method opens its own connection through
 * Db.Abrir and disposes it before returning, so nothing is held between calls. Selected columns
 * are mapped to Empresa properties by name.
 */
using Dapper;
using BravoDex.Core.Models;

namespace BravoDex.Core.Data;

public sealed class EmpresaRepositorio
{
    /// <summary>
    /// Shared by Listar and ObterPorId; a column missing here never reaches Empresa when reading.
    /// </summary>
    private const string Colunas =
        "Id, Cnpj, RazaoSocial, NomeFantasia, InscricaoEstadual, RepresentanteLegal, Logradouro, Numero, Complemento, Bairro, CodigoMunicipio, Municipio, Cep, Uf, Telefone, Email, ChavePix, DadosBancarios, LogoPath, CriadoEm";

    public IReadOnlyList<Empresa> Listar(string? filtro = null)
    {
        using var con = Db.Abrir();
        var sql = $"SELECT {Colunas} FROM Empresas";
        object? args = null;
        // A null or blank filter returns every company.
        if (!string.IsNullOrWhiteSpace(filtro))
        {
            sql += " WHERE RazaoSocial LIKE @f OR NomeFantasia LIKE @f OR Cnpj LIKE @f";
            // The trimmed text is wrapped in %, so " abc " becomes "%abc%" and matches anywhere in
            // the name, trade name or CNPJ. SQLite LIKE ignores case only for ASCII letters.
            args = new { f = $"%{filtro.Trim()}%" };
        }
        sql += " ORDER BY RazaoSocial COLLATE NOCASE";
        return con.Query<Empresa>(sql, args).AsList();
    }

    public Empresa? ObterPorId(int id)
    {
        using var con = Db.Abrir();
        // Returns null when no row matches; Id is the primary key, so at most one row can.
        return con.QuerySingleOrDefault<Empresa>(
            $"SELECT {Colunas} FROM Empresas WHERE Id = @id", new { id });
    }

    public int Inserir(Empresa e)
    {
        using var con = Db.Abrir();
        const string sql = """
            INSERT INTO Empresas
             (Cnpj, RazaoSocial, NomeFantasia, InscricaoEstadual, RepresentanteLegal,
              Logradouro, Numero, Complemento, Bairro, CodigoMunicipio, Municipio, Cep, Uf, Telefone, Email,
              ChavePix, DadosBancarios, LogoPath)
            VALUES
             (@Cnpj, @RazaoSocial, @NomeFantasia, @InscricaoEstadual, @RepresentanteLegal,
              @Logradouro, @Numero, @Complemento, @Bairro, @CodigoMunicipio, @Municipio, @Cep, @Uf, @Telefone, @Email,
              @ChavePix, @DadosBancarios, @LogoPath);
            SELECT last_insert_rowid();
            """;
        // The INSERT and last_insert_rowid run on the same connection, so the new Id is returned.
        // e.Id is not updated, and CriadoEm takes the table default.
        return con.ExecuteScalar<int>(sql, e);
    }

    public void Atualizar(Empresa e)
    {
        using var con = Db.Abrir();
        const string sql = """
            UPDATE Empresas SET
              Cnpj=@Cnpj, RazaoSocial=@RazaoSocial, NomeFantasia=@NomeFantasia, InscricaoEstadual=@InscricaoEstadual,
              RepresentanteLegal=@RepresentanteLegal, Logradouro=@Logradouro, Numero=@Numero, Complemento=@Complemento,
              Bairro=@Bairro, CodigoMunicipio=@CodigoMunicipio, Municipio=@Municipio, Cep=@Cep, Uf=@Uf,
              Telefone=@Telefone, Email=@Email, ChavePix=@ChavePix, DadosBancarios=@DadosBancarios, LogoPath=@LogoPath
            WHERE Id=@Id;
            """;
        con.Execute(sql, e);
    }

    public void Excluir(int id)
    {
        using var con = Db.Abrir();
        // Abrir turns on foreign keys, so this fails while any Fatura references the company. An
        // unknown id deletes nothing and raises no error.
        con.Execute("DELETE FROM Empresas WHERE Id = @id", new { id });
    }

    public int Contar()
    {
        using var con = Db.Abrir();
        return con.ExecuteScalar<int>("SELECT COUNT(*) FROM Empresas");
    }
}
