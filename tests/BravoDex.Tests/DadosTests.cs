/*
 * Exercises the company, client, equipment and invoice repositories against the new database file
 * that BancoTemporario sets up per test. The tests cover migrating an old schema, list ordering
 * and text filters, and updates and deletes, including a company delete refused while an invoice
 * references it. They also cover invoice items saved in order with recomputed totals, sequential
 * numbering per company and per year, and period filters by company, client and job.
 */
using BravoDex.Core.Data;
using BravoDex.Core.Models;
using Microsoft.Data.Sqlite;

namespace BravoDex.Tests;

public class DadosTests : BancoTemporario
{
    private readonly EmpresaRepositorio _empresas = new();
    private readonly ClienteRepositorio _clientes = new();
    private readonly EquipamentoRepositorio _equipamentos = new();
    private readonly FaturaRepositorio _faturas = new();

    /// <summary>
    /// Builds and saves an invoice with a single item worth 100 and returns it. Ano is taken from
    /// the first four characters of the date, so "2026-01-10" gives 2026. ClienteId defaults to 0.
    /// </summary>
    private Fatura NovaFatura(int empresaId, string numero, int seq, string data, string cliente = "Cliente", string obra = "Obra", int clienteId = 0)
    {
        var f = new Fatura
        {
            EmpresaId = empresaId, Numero = numero, Sequencial = seq, Ano = int.Parse(data[..4]), DataEmissao = data,
            DestNome = cliente, Obra = obra, ClienteId = clienteId, ValorTotal = 100,
        };
        f.Itens.Add(new FaturaItem { Descricao = "Item", Quantidade = 1, ValorUnitario = 100 });
        _faturas.Salvar(f);
        return f;
    }

    [Fact]
    public void Inicializar_migra_banco_antigo_sem_as_colunas_novas()
    {
        // The old database goes in the same per-test folder, so Dispose removes it as well.
        Db.Caminho = Path.Combine(Pasta, "antigo.db");
        using (var con = new SqliteConnection("Data Source=" + Db.Caminho))
        {
            con.Open();
            using var cmd = con.CreateCommand();
            // Both tables are created as an old schema would have them. Empresas lacks ChavePix,
            // and Faturas lacks FretePorConta, MostrarTransporte and Medicao. Each table holds one
            // row that the migration must keep.
            cmd.CommandText = "CREATE TABLE Empresas (Id INTEGER PRIMARY KEY AUTOINCREMENT, RazaoSocial TEXT NOT NULL DEFAULT '', Cnpj TEXT NOT NULL DEFAULT '', NomeFantasia TEXT NOT NULL DEFAULT '', InscricaoEstadual TEXT NOT NULL DEFAULT '', RepresentanteLegal TEXT NOT NULL DEFAULT '', Logradouro TEXT NOT NULL DEFAULT '', Numero TEXT NOT NULL DEFAULT '', Complemento TEXT NOT NULL DEFAULT '', Bairro TEXT NOT NULL DEFAULT '', CodigoMunicipio TEXT NOT NULL DEFAULT '', Municipio TEXT NOT NULL DEFAULT '', Cep TEXT NOT NULL DEFAULT '', Uf TEXT NOT NULL DEFAULT 'PA', Telefone TEXT NOT NULL DEFAULT '', Email TEXT NOT NULL DEFAULT '', LogoPath TEXT NOT NULL DEFAULT '', CriadoEm TEXT NOT NULL DEFAULT '');" +
                "CREATE TABLE Faturas (Id INTEGER PRIMARY KEY AUTOINCREMENT, EmpresaId INTEGER NOT NULL, Numero TEXT NOT NULL DEFAULT '', DataEmissao TEXT NOT NULL DEFAULT '');" +
                "INSERT INTO Empresas (RazaoSocial) VALUES ('Antiga'); INSERT INTO Faturas (EmpresaId, Numero) VALUES (1, '2020-001');";
            cmd.ExecuteNonQuery();
        }
        // Clearing the pools releases the connection used to build the old file before
        // Db.Inicializar works on it.
        SqliteConnection.ClearAllPools();

        Db.Inicializar();
        Db.Inicializar(); // idempotente

        using var c = Db.Abrir();
        using var q = c.CreateCommand();
        q.CommandText = "SELECT ChavePix || '|' || (SELECT FretePorConta || MostrarTransporte || Medicao FROM Faturas) FROM Empresas";
        // In SQLite, || with any NULL operand yields NULL. Getting "|EMITENTE0" therefore shows
        // that every added column was filled with a non-null default on the existing rows: an
        // empty ChavePix and the three invoice columns concatenating to "EMITENTE0".
        Assert.Equal("|EMITENTE0", q.ExecuteScalar());
        Assert.Equal("Antiga", _empresas.Listar().Single().RazaoSocial);
    }

    [Fact]
    public void Empresas_listar_filtrar_inserir_atualizar_e_excluir_recusada_com_fatura()
    {
        var id = _empresas.Inserir(new Empresa { RazaoSocial = "Beta Locações", Cnpj = "11222333000181", ChavePix = "pix-beta" });
        _empresas.Inserir(new Empresa { RazaoSocial = "alfa Máquinas", NomeFantasia = "Alfa" });

        // The ordering ignores case. A binary comparison would put "Beta" (B = 66) before "alfa"
        // (a = 97).
        Assert.Equal(new[] { "alfa Máquinas", "Beta Locações" }, _empresas.Listar().Select(e => e.RazaoSocial));
        // The filter is trimmed and then matched inside the CNPJ, so "2223" is found in
        // "11222333000181".
        Assert.Equal("Beta Locações", _empresas.Listar(" 2223 ").Single().RazaoSocial);
        // A filter made only of spaces behaves like no filter and returns both companies.
        Assert.Equal(2, _empresas.Listar("   ").Count);

        var e = _empresas.ObterPorId(id)!;
        Assert.Equal("pix-beta", e.ChavePix);
        e.DadosBancarios = "Banco 001 Ag 1 CC 2";
        _empresas.Atualizar(e);
        Assert.Equal("Banco 001 Ag 1 CC 2", _empresas.ObterPorId(id)!.DadosBancarios);

        NovaFatura(id, "2026-001", 1, "2026-01-10");
        // The database refuses to delete a company while an invoice references it, and both
        // companies remain.
        Assert.ThrowsAny<SqliteException>(() => _empresas.Excluir(id));
        Assert.Equal(2, _empresas.Contar());

        // Deleting the only invoice first removes the reference, so the company delete then
        // succeeds.
        _faturas.Excluir(_faturas.ListarResumo().Single().Id);
        _empresas.Excluir(id);
        Assert.Null(_empresas.ObterPorId(id));
    }

    [Fact]
    public void Clientes_listar_filtrar_inserir_atualizar_e_excluir()
    {
        var id = _clientes.Inserir(new Cliente { RazaoSocial = "Construtora Sol", CpfCnpj = "12345678000199", Uf = "PA" });
        _clientes.Inserir(new Cliente { RazaoSocial = "Ana Pereira", TipoPessoa = "F", Fantasia = "Ana Obras" });

        Assert.Equal(new[] { "Ana Pereira", "Construtora Sol" }, _clientes.Listar().Select(c => c.RazaoSocial));
        Assert.Equal("Ana Pereira", _clientes.Listar("obras").Single().RazaoSocial);
        Assert.Equal("Construtora Sol", _clientes.Listar("5678").Single().RazaoSocial);

        var c = _clientes.ObterPorId(id)!;
        // TipoPessoa was not set on insert and reads back as "J".
        Assert.Equal("J", c.TipoPessoa);
        c.Municipio = "Belém";
        _clientes.Atualizar(c);
        Assert.Equal("Belém", _clientes.ObterPorId(id)!.Municipio);

        _clientes.Excluir(id);
        Assert.Equal(1, _clientes.Contar());
    }

    [Fact]
    public void Equipamentos_listar_filtrar_inserir_atualizar_e_excluir()
    {
        var id = _equipamentos.Inserir(new Equipamento { Descricao = "Retroescavadeira", Marca = "CAT", ValorUnitario = 450.5 });
        _equipamentos.Inserir(new Equipamento { Descricao = "Caminhão basculante", Identificacao = "ABC-1234" });

        // The list is ordered by Descricao, so "Caminhão basculante" comes before
        // "Retroescavadeira". The next line shows that Identificacao is searched without regard to
        // case.
        Assert.Equal("Caminhão basculante", _equipamentos.Listar().First().Descricao);
        Assert.Equal("Caminhão basculante", _equipamentos.Listar("abc").Single().Descricao);

        var e = _equipamentos.ObterPorId(id)!;
        // Unidade was not set on insert and reads back as "DIÁRIA".
        Assert.Equal("DIÁRIA", e.Unidade);
        e.Unidade = "MÊS";
        _equipamentos.Atualizar(e);
        Assert.Equal("MÊS", _equipamentos.ObterPorId(id)!.Unidade);

        _equipamentos.Excluir(id);
        Assert.Equal(1, _equipamentos.Contar());
    }

    [Fact]
    public void Fatura_salva_com_itens_em_ordem_regrava_na_atualizacao_e_remove_com_a_fatura()
    {
        var emp = _empresas.Inserir(new Empresa { RazaoSocial = "Emitente" });
        var f = new Fatura { EmpresaId = emp, Numero = "2026-001", Sequencial = 1, Ano = 2026, DataEmissao = "2026-05-02", MostrarTransporte = true };
        // The ValorTotal of 999 given here is not kept.
        f.Itens.Add(new FaturaItem { Descricao = "B", Quantidade = 2, ValorUnitario = 10.005, ValorTotal = 999 });
        f.Itens.Add(new FaturaItem { Descricao = "A", Quantidade = 3, ValorUnitario = 7 });

        var id = _faturas.Salvar(f);
        var lida = _faturas.ObterPorId(id)!;
        Assert.True(lida.MostrarTransporte);
        // Items come back in the order they were added, B then A, not sorted by description.
        Assert.Equal(new[] { "B", "A" }, lida.Itens.Select(i => i.Descricao));
        // The stored totals are recomputed from quantity times unit price: 2 × 10.005 reads back
        // as 20.01 and 3 × 7 as 21.
        Assert.Equal(new[] { 20.01, 21.0 }, lida.Itens.Select(i => i.ValorTotal));

        lida.Itens.RemoveAt(0);
        lida.Obra = "Nova obra";
        // Saving an invoice that already has an Id updates it and rewrites its items, so the
        // removed item "B" is gone.
        _faturas.Salvar(lida);
        var regravada = _faturas.ObterPorId(id)!;
        Assert.Equal("Nova obra", regravada.Obra);
        Assert.Equal("A", regravada.Itens.Single().Descricao);

        _faturas.Excluir(id);
        Assert.Null(_faturas.ObterPorId(id));
        using var c = Db.Abrir();
        using var q = c.CreateCommand();
        q.CommandText = "SELECT COUNT(*) FROM FaturaItens";
        // COUNT(*) comes back as a 64-bit integer, hence 0L. Zero rows confirms that the items
        // were deleted with the invoice.
        Assert.Equal(0L, q.ExecuteScalar());

        // Um item que o banco recusa desfaz a fatura nova; salvar de novo, já corrigido, a insere.
        var falha = new Fatura { EmpresaId = emp, Numero = "2026-002", Sequencial = 2, Ano = 2026, DataEmissao = "2026-05-03" };
        // A null Descricao is rejected by the database when the item is inserted.
        falha.Itens.Add(new FaturaItem { Descricao = null! });
        Assert.Throws<SqliteException>(() => _faturas.Salvar(falha));
        falha.Itens[0].Descricao = "C";
        // The second save reuses the number "2026-002" and ends with only the corrected item "C",
        // so the failed attempt left neither the invoice nor any item behind.
        Assert.Equal("C", _faturas.ObterPorId(_faturas.Salvar(falha))!.Itens.Single().Descricao);
    }

    [Fact]
    public void ProximoNumero_segue_por_empresa_e_por_ano()
    {
        var a = _empresas.Inserir(new Empresa { RazaoSocial = "A" });
        var b = _empresas.Inserir(new Empresa { RazaoSocial = "B" });
        // With no invoices yet, numbering starts at sequence 1, formatted as year, hyphen and
        // three zero-padded digits.
        Assert.Equal((1, "2026-001"), _faturas.ProximoNumero(a, 2026));

        NovaFatura(a, "2026-041", 41, "2026-02-01");
        NovaFatura(a, "2025-007", 7, "2025-02-01");

        // The next number follows the highest sequence in that company and year: 41 gives 42 and
        // "2026-042". Year 2025 counts on from its own 7, and company B starts again at 1.
        Assert.Equal((42, "2026-042"), _faturas.ProximoNumero(a, 2026));
        Assert.Equal((8, "2025-008"), _faturas.ProximoNumero(a, 2025));
        Assert.Equal((1, "2026-001"), _faturas.ProximoNumero(b, 2026));
    }

    [Fact]
    public void ListarResumo_busca_e_ListarPeriodo_filtra()
    {
        var a = _empresas.Inserir(new Empresa { RazaoSocial = "Emitente A" });
        var b = _empresas.Inserir(new Empresa { RazaoSocial = "Emitente B" });
        NovaFatura(a, "2026-001", 1, "2026-01-15", "Construtora Sol", "Ponte", clienteId: 5);
        NovaFatura(a, "2026-002", 2, "2026-02-15", "Mineradora Lua", "Estrada", clienteId: 6);
        NovaFatura(b, "2026-001", 1, "2026-03-15", "Construtora Sol", "Porto", clienteId: 5);

        Assert.Equal(3, _faturas.ListarResumo().Count);
        // "sol" matches the client name "Construtora Sol" on invoices from both emitters.
        Assert.Equal(2, _faturas.ListarResumo("sol").Count);
        // The trimmed " 002 " matches Numero "2026-002".
        Assert.Equal("Estrada", _faturas.ListarResumo(" 002 ").Single().Obra);
        // "porto" matches the Obra. EmitenteNome carries the issuing company's RazaoSocial.
        Assert.Equal("Emitente B", _faturas.ListarResumo("porto").Single().EmitenteNome);

        // Only the January and February invoices fall in the range, and they come back in date
        // order, so the March one is left out.
        Assert.Equal(new[] { "Ponte", "Estrada" }, _faturas.ListarPeriodo("2026-01-01", "2026-02-28").Select(f => f.Obra));
        Assert.Equal("Porto", _faturas.ListarPeriodo("2026-01-01", "2026-12-31", empresaId: b).Single().Obra);
        // The client filter spans emitters, so client 5 gets one invoice from A and one from B.
        Assert.Equal(2, _faturas.ListarPeriodo("2026-01-01", "2026-12-31", clienteId: 5).Count);
        // The obra filter matches part of the text, so "trad" finds "Estrada".
        Assert.Equal("Estrada", _faturas.ListarPeriodo("2026-01-01", "2026-12-31", obra: "trad").Single().Obra);
    }
}
