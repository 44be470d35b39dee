/*
 * Reads and writes invoices and their line items with Dapper. Every method opens and disposes its
 * own connection from Db.Abrir(). The two listing queries return light FaturaResumo rows joined
 * with the issuing company's RazaoSocial, while ObterPorId loads a full Fatura plus its items.
 * ProximoNumero derives the next per-company, per-year sequence that a caller can set on a Fatura
 * before Salvar. Salvar inserts or updates the header and rewrites all items inside one
 * transaction.
 */
using Dapper;
using BravoDex.Core.Models;
namespace BravoDex.Core.Data;
/// <summary>Linha leve para a listagem (sem carregar os itens).</summary>
public sealed class FaturaResumo
{
    public int Id { get; set; }
    public string Numero { get; set; } = "";
    public string DataEmissao { get; set; } = "";
    public string Obra { get; set; } = "";
    public string DestNome { get; set; } = "";
    public double ValorTotal { get; set; }
    public string Situacao { get; set; } = "";
    public string EmitenteNome { get; set; } = "";

    /// <summary>
    /// Both are derived on every read from DataEmissao and ValorTotal; having no setter, they are
    /// not filled by the queries.
    /// </summary>
    public string DataEmissaoBr => Formatadores.DataBr(DataEmissao);
    public string ValorFormatado => Formatadores.MoedaRs(ValorTotal);
}
public sealed class FaturaRepositorio
{
    /// <summary>
    /// Dapper fills Fatura by matching these names to its properties, so a column missing here
    /// stays at its default on loaded invoices.
    /// </summary>
    private const string Colunas =
        "Id, EmpresaId, Numero, Sequencial, Ano, DataEmissao, DataSaida, HoraSaida, Vencimento, " +
        "NaturezaOperacao, Obra, ClienteId, DestNome, DestCpfCnpj, DestInscricaoEstadual, DestEndereco, " +
        "DestBairro, DestMunicipio, DestUf, DestCep, DestTelefone, ValorTotal, ValorPorExtenso, Medicao, " +
        "PeriodoInicio, PeriodoFim, InformacoesComplementares, TextoLegal, " +
        "MostrarTransporte, TranspNome, TranspCnpj, TranspPlaca, TranspUf, TranspMunicipio, FretePorConta, " +
        "VolQuantidade, VolEspecie, VolPesoBruto, Situacao, CriadoEm";

    public IReadOnlyList<FaturaResumo> ListarResumo(string? filtro = null)
    {
        using var c = Db.Abrir();
        var sql = @"
SELECT f.Id, f.Numero, f.DataEmissao, f.Obra, f.DestNome, f.ValorTotal, f.Situacao,
       e.RazaoSocial AS EmitenteNome
FROM Faturas f
LEFT JOIN Empresas e ON e.Id = f.EmpresaId";
        // With no filter the parameter object stays null and the query runs unfiltered.
        object? param = null;
        if (!string.IsNullOrWhiteSpace(filtro))
        {
            sql += " WHERE f.Numero LIKE @f OR f.DestNome LIKE @f OR f.Obra LIKE @f";
            // One @f value serves all three LIKE tests, so " Ponte " becomes "%Ponte%" and matches
            // the text anywhere in the number, recipient or site.
            param = new { f = $"%{filtro.Trim()}%" };
        }
        // Sorting by Ano then Sequencial puts the newest invoice first without relying on how
        // Numero sorts as text.
        sql += " ORDER BY f.Ano DESC, f.Sequencial DESC";
        return c.Query<FaturaResumo>(sql, param).AsList();
    }

    /// <summary>Faturas emitidas em um período.</summary>
    public IReadOnlyList<FaturaResumo> ListarPeriodo(string dataIni, string dataFim,
        int empresaId = 0, int clienteId = 0, string? obra = null)
    {
        using var c = Db.Abrir();
        var sql = @"
SELECT f.Id, f.Numero, f.DataEmissao, f.Obra, f.DestNome, f.ValorTotal, f.Situacao,
       e.RazaoSocial AS EmitenteNome
FROM Faturas f
LEFT JOIN Empresas e ON e.Id = f.EmpresaId
WHERE f.DataEmissao BETWEEN @dataIni AND @dataFim";
        // A zero id or blank obra omits its clause; the matching parameter is still sent but goes
        // unused.
        if (empresaId > 0) sql += " AND f.EmpresaId = @empresaId";
        if (clienteId > 0) sql += " AND f.ClienteId = @clienteId";
        if (!string.IsNullOrWhiteSpace(obra)) sql += " AND f.Obra LIKE @obra";
        // Unlike ListarResumo, this lists oldest first. BETWEEN includes both dataIni and dataFim.
        sql += " ORDER BY f.DataEmissao, f.Sequencial";

        return c.Query<FaturaResumo>(sql, new
        {
            dataIni,
            dataFim,
            empresaId,
            clienteId,
            obra = string.IsNullOrWhiteSpace(obra) ? null : $"%{obra.Trim()}%"
        }).AsList();
    }

    public Fatura? ObterPorId(int id)
    {
        using var c = Db.Abrir();
        // Returns null when no row has this id, and in that case the item query is skipped.
        var f = c.QuerySingleOrDefault<Fatura>(
            $"SELECT {Colunas} FROM Faturas WHERE Id = @id", new { id });
        if (f is null) return null;
        // Items come back in Ordem order, the positions Salvar assigns.
        f.Itens = c.Query<FaturaItem>(
            "SELECT Id, FaturaId, Ordem, Descricao, Unidade, Quantidade, ValorUnitario, ValorTotal FROM FaturaItens WHERE FaturaId = @id ORDER BY Ordem", new { id }).AsList();
        return f;
    }

    /// <summary>Próximo número sequencial e código (Ano-Seq) para a empresa/ano informados.</summary>
    public (int Sequencial, string Numero) ProximoNumero(int empresaId, int ano)
    {
        using var c = Db.Abrir();
        var max = c.ExecuteScalar<int?>(
            "SELECT MAX(Sequencial) FROM Faturas WHERE EmpresaId=@empresaId AND Ano=@ano",
            new { empresaId, ano });
        // MAX is NULL when the company has no invoice that year, giving 1. If the max is 7, seq is
        // 8 and Numero is "{ano}-008". The 000 format pads to three digits, but 1000 still prints
        // in full.
        var seq = (max ?? 0) + 1;
        return (seq, $"{ano}-{seq:000}");
    }

    /// <summary>Insere (Id==0) ou atualiza a fatura e regrava seus itens.</summary>
    public int Salvar(Fatura f)
    {
        using var c = Db.Abrir();
        using var tr = c.BeginTransaction();

        // For an update the existing id is kept and used for the items.
        var id = f.Id;
        if (f.Id == 0)
        {
            // The INSERT and last_insert_rowid() run as one command inside the transaction on this
            // connection, so the id read back is the row just inserted. The item inserts below use
            // it, and it is written into f.Id only after the commit, so a failed save leaves Id 0.
            id = c.ExecuteScalar<int>(@"
INSERT INTO Faturas
 (EmpresaId, Numero, Sequencial, Ano, DataEmissao, DataSaida, HoraSaida, Vencimento, NaturezaOperacao, Obra,
  ClienteId, DestNome, DestCpfCnpj, DestInscricaoEstadual, DestEndereco, DestBairro, DestMunicipio,
  DestUf, DestCep, DestTelefone, ValorTotal, ValorPorExtenso, Medicao, PeriodoInicio, PeriodoFim,
  InformacoesComplementares, TextoLegal,
  MostrarTransporte, TranspNome, TranspCnpj, TranspPlaca, TranspUf, TranspMunicipio, FretePorConta,
  VolQuantidade, VolEspecie, VolPesoBruto, Situacao)
VALUES
 (@EmpresaId, @Numero, @Sequencial, @Ano, @DataEmissao, @DataSaida, @HoraSaida, @Vencimento, @NaturezaOperacao, @Obra,
  @ClienteId, @DestNome, @DestCpfCnpj, @DestInscricaoEstadual, @DestEndereco, @DestBairro, @DestMunicipio,
  @DestUf, @DestCep, @DestTelefone, @ValorTotal, @ValorPorExtenso, @Medicao, @PeriodoInicio, @PeriodoFim,
  @InformacoesComplementares, @TextoLegal,
  @MostrarTransporte, @TranspNome, @TranspCnpj, @TranspPlaca, @TranspUf, @TranspMunicipio, @FretePorConta,
  @VolQuantidade, @VolEspecie, @VolPesoBruto, @Situacao);
SELECT last_insert_rowid();", f, transaction: tr);
        }
        else
        {
            // The statement binds every header field from f, so fields the caller left unset are
            // overwritten too.
            c.Execute(@"
UPDATE Faturas SET
  EmpresaId=@EmpresaId, Numero=@Numero, Sequencial=@Sequencial, Ano=@Ano, DataEmissao=@DataEmissao,
  DataSaida=@DataSaida, HoraSaida=@HoraSaida, Vencimento=@Vencimento, NaturezaOperacao=@NaturezaOperacao, Obra=@Obra,
  ClienteId=@ClienteId, DestNome=@DestNome, DestCpfCnpj=@DestCpfCnpj, DestInscricaoEstadual=@DestInscricaoEstadual,
  DestEndereco=@DestEndereco, DestBairro=@DestBairro, DestMunicipio=@DestMunicipio, DestUf=@DestUf,
  DestCep=@DestCep, DestTelefone=@DestTelefone, ValorTotal=@ValorTotal, ValorPorExtenso=@ValorPorExtenso,
  Medicao=@Medicao, PeriodoInicio=@PeriodoInicio, PeriodoFim=@PeriodoFim,
  InformacoesComplementares=@InformacoesComplementares, TextoLegal=@TextoLegal,
  MostrarTransporte=@MostrarTransporte, TranspNome=@TranspNome, TranspCnpj=@TranspCnpj, TranspPlaca=@TranspPlaca,
  TranspUf=@TranspUf, TranspMunicipio=@TranspMunicipio, FretePorConta=@FretePorConta,
  VolQuantidade=@VolQuantidade, VolEspecie=@VolEspecie, VolPesoBruto=@VolPesoBruto, Situacao=@Situacao
WHERE Id=@Id;", f, transaction: tr);

            // Old items are deleted and re-inserted from f.Itens below. An item removed from the
            // list disappears, and the remaining items get new positions.
            c.Execute("DELETE FROM FaturaItens WHERE FaturaId=@Id", new { f.Id }, transaction: tr);
        }

        // Ordem is rewritten from list position as 0, 1, 2 and so on, whatever values the items
        // carried.
        int ordem = 0;
        foreach (var item in f.Itens)
        {
            item.FaturaId = id;
            item.Ordem = ordem++;
            // Recalcular runs before the insert, so whatever it updates on the item is what gets
            // stored.
            item.Recalcular();
            c.Execute(@"
INSERT INTO FaturaItens (FaturaId, Ordem, Descricao, Unidade, Quantidade, ValorUnitario, ValorTotal)
VALUES (@FaturaId, @Ordem, @Descricao, @Unidade, @Quantidade, @ValorUnitario, @ValorTotal);", item, transaction: tr);
        }

        // If any statement above throws, the transaction is disposed without this commit and rolls
        // back. The header and items are then left as they were.
        tr.Commit();
        // The id is stored back into f only after a successful commit, then returned.
        return f.Id = id;
    }

    public void Excluir(int id)
    {
        using var c = Db.Abrir();
        // Runs without a transaction. An id that does not exist affects no rows and raises no
        // error.
        c.Execute("DELETE FROM Faturas WHERE Id = @id", new { id });
    }

    public int Contar()
    {
        using var c = Db.Abrir();
        // Counts every invoice, with no company or period filter.
        return c.ExecuteScalar<int>("SELECT COUNT(*) FROM Faturas");
    }
}
