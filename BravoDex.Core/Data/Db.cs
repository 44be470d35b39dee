/*
 * Keeps all data in one SQLite file under the user's application-data folder. It hands out opened
 * connections that enforce foreign keys, and it creates and upgrades the schema. Inicializar makes
 * the folder, runs SchemaSql, then Migrar, which adds columns missing from older files one
 * AdicionarColuna call at a time. Caminho is shared static state, so setting it before Inicializar
 * or Abrir redirects every later connection. The repositories query tables that only Inicializar
 * creates, so it has to run before they are used.
 */
using Microsoft.Data.Sqlite;

namespace BravoDex.Core.Data;

/// <summary>Acesso ao SQLite local (um arquivo, zero servidor). Migrações embutidas na inicialização.</summary>
public static class Db
{
    /// <summary>
    /// Null until Caminho is first read or set; null means the default path is used.
    /// </summary>
    private static string? _caminho;

    /// <summary>Pasta de dados do sistema.</summary>
    public static string RaizDados =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BravoDex");

    /// <summary>Caminho do arquivo .db.</summary>
    public static string Caminho
    {
        // Lazily defaults to bravodex.db under RaizDados, so Inicializar must create that folder
        // before the first open.
        get => _caminho ??= Path.Combine(RaizDados, "bravodex.db");
        // Setting the path affects only connections opened afterwards, because ConnectionString
        // reads Caminho each time. Setting null brings back the default on the next get through
        // ??=.
        set => _caminho = value;
    }

    /// <summary>
    /// Rebuilt on every read. ReadWriteCreate makes SQLite create a missing file but not its
    /// folder, and Shared lets connections in this process share one cache.
    /// </summary>
    public static string ConnectionString => new SqliteConnectionStringBuilder
    {
        DataSource = Caminho,
        Mode = SqliteOpenMode.ReadWriteCreate,
        Cache = SqliteCacheMode.Shared
    }.ToString();

    /// <summary>
    /// The caller owns the returned open connection and must dispose it; every repository method
    /// does this with using.
    /// </summary>
    public static SqliteConnection Abrir()
    {
        var con = new SqliteConnection(ConnectionString);
        con.Open();
        using var cmd = con.CreateCommand();
        // SQLite keeps foreign-key enforcement per connection and off by default. So it is
        // switched on for each open, or the Faturas-to-Empresas reference and the FaturaItens
        // cascade would be ignored.
        cmd.CommandText = "PRAGMA foreign_keys = ON;";
        cmd.ExecuteNonQuery();
        return con;
    }

    /// <summary>Cria o schema (idempotente) e aplica migrações pontuais.</summary>
    public static void Inicializar()
    {
        // Made first because ReadWriteCreate in Abrir creates only the .db file, not the folder
        // that holds it.
        Directory.CreateDirectory(Path.GetDirectoryName(Caminho)!);
        using var con = Abrir();
        using var cmd = con.CreateCommand();
        // SchemaSql holds many statements, and this one ExecuteNonQuery runs them in order.
        cmd.CommandText = SchemaSql;
        cmd.ExecuteNonQuery();
        // On a new file the tables already have every column, so each AdicionarColuna finds its
        // column and returns. On an older file CREATE TABLE IF NOT EXISTS is skipped, and these
        // calls add what is missing.
        Migrar();
    }

    /// <summary>Migrações incrementais para bancos criados em versões anteriores.</summary>
    private static void Migrar()
    {
        // Each call is independent and opens its own connection, so order does not matter. A new
        // column belongs both here and in SchemaSql, with the same default, so old and new files
        // end up alike.
        AdicionarColuna("Empresas", "ChavePix", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Empresas", "DadosBancarios", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "Vencimento", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "Medicao", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "PeriodoInicio", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "PeriodoFim", "TEXT NOT NULL DEFAULT ''");
        // SQLite only accepts ADD COLUMN ... NOT NULL with a non-null default, and existing rows
        // take that default. For example, old invoices read MostrarTransporte = 0.
        AdicionarColuna("Faturas", "MostrarTransporte", "INTEGER NOT NULL DEFAULT 0");
        AdicionarColuna("Faturas", "TranspNome", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "TranspCnpj", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "TranspPlaca", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "TranspUf", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "TranspMunicipio", "TEXT NOT NULL DEFAULT ''");
        // The default matches the one in SchemaSql, so migrated rows read 'EMITENTE' just like
        // rows in a freshly created file.
        AdicionarColuna("Faturas", "FretePorConta", "TEXT NOT NULL DEFAULT 'EMITENTE'");
        AdicionarColuna("Faturas", "VolQuantidade", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "VolEspecie", "TEXT NOT NULL DEFAULT ''");
        AdicionarColuna("Faturas", "VolPesoBruto", "TEXT NOT NULL DEFAULT ''");
    }

    /// <summary>
    /// tabela, coluna and definicao are placed into the SQL text as written, so they must be plain
    /// identifiers and a column definition.
    /// </summary>
    private static void AdicionarColuna(string tabela, string coluna, string definicao)
    {
        using var con = Abrir();
        using (var cmd = con.CreateCommand())
        {
            // Consulta parametrizada (tabela/coluna são literais fixos aqui; o valor usa parâmetro).
            cmd.CommandText = "SELECT COUNT(*) FROM pragma_table_info('" + tabela + "') WHERE name=@c";
            var p = cmd.CreateParameter();
            p.ParameterName = "@c";
            p.Value = coluna;
            cmd.Parameters.Add(p);
            // The name comparison with = is exact-case, so coluna should be spelled exactly as in
            // SchemaSql for an existing column to be found.
            var existe = Convert.ToInt64(cmd.ExecuteScalar()) > 0;
            // Returning here disposes the command and the connection through using, leaving the
            // table untouched.
            if (existe) return;
        }
        using var alter = con.CreateCommand();
        // Runs on the same connection after the check's command has been disposed, and adds one
        // column with its definition.
        alter.CommandText = $"ALTER TABLE {tabela} ADD COLUMN {coluna} {definicao}";
        alter.ExecuteNonQuery();
    }

    /// <summary>
    /// Every CREATE uses IF NOT EXISTS, so rerunning it never alters an existing table, which is
    /// why Migrar exists. Text columns are NOT NULL DEFAULT '', so unset values read as empty
    /// strings. Faturas.EmpresaId has no ON DELETE, so deleting a company that still has invoices
    /// fails. Deleting a Fatura removes its FaturaItens by cascade, and CriadoEm is filled with
    /// local time.
    /// </summary>
    private const string SchemaSql = """
        CREATE TABLE IF NOT EXISTS Empresas (
            Id                INTEGER PRIMARY KEY AUTOINCREMENT,
            Cnpj              TEXT    NOT NULL DEFAULT '',
            RazaoSocial       TEXT    NOT NULL DEFAULT '',
            NomeFantasia      TEXT    NOT NULL DEFAULT '',
            InscricaoEstadual TEXT    NOT NULL DEFAULT '',
            RepresentanteLegal TEXT   NOT NULL DEFAULT '',
            Logradouro        TEXT    NOT NULL DEFAULT '',
            Numero            TEXT    NOT NULL DEFAULT '',
            Complemento       TEXT    NOT NULL DEFAULT '',
            Bairro            TEXT    NOT NULL DEFAULT '',
            CodigoMunicipio   TEXT    NOT NULL DEFAULT '',
            Municipio         TEXT    NOT NULL DEFAULT '',
            Cep               TEXT    NOT NULL DEFAULT '',
            Uf                TEXT    NOT NULL DEFAULT 'PA',
            Telefone          TEXT    NOT NULL DEFAULT '',
            Email             TEXT    NOT NULL DEFAULT '',
            ChavePix          TEXT    NOT NULL DEFAULT '',
            DadosBancarios    TEXT    NOT NULL DEFAULT '',
            LogoPath          TEXT    NOT NULL DEFAULT '',
            CriadoEm          TEXT    NOT NULL DEFAULT (datetime('now','localtime'))
        );
        CREATE INDEX IF NOT EXISTS IX_Empresas_Razao ON Empresas(RazaoSocial);

        CREATE TABLE IF NOT EXISTS Clientes (
            Id                INTEGER PRIMARY KEY AUTOINCREMENT,
            TipoPessoa        TEXT    NOT NULL DEFAULT 'J',
            CpfCnpj           TEXT    NOT NULL DEFAULT '',
            InscricaoEstadual TEXT    NOT NULL DEFAULT '',
            RazaoSocial       TEXT    NOT NULL DEFAULT '',
            Fantasia          TEXT    NOT NULL DEFAULT '',
            RepresentanteLegal TEXT   NOT NULL DEFAULT '',
            Logradouro        TEXT    NOT NULL DEFAULT '',
            Numero            TEXT    NOT NULL DEFAULT '',
            Complemento       TEXT    NOT NULL DEFAULT '',
            Bairro            TEXT    NOT NULL DEFAULT '',
            CodMunicipio      TEXT    NOT NULL DEFAULT '',
            Municipio         TEXT    NOT NULL DEFAULT '',
            Cep               TEXT    NOT NULL DEFAULT '',
            Uf                TEXT    NOT NULL DEFAULT '',
            Telefone          TEXT    NOT NULL DEFAULT '',
            Email             TEXT    NOT NULL DEFAULT '',
            CriadoEm          TEXT    NOT NULL DEFAULT (datetime('now','localtime'))
        );
        CREATE INDEX IF NOT EXISTS IX_Clientes_Razao ON Clientes(RazaoSocial);
        CREATE INDEX IF NOT EXISTS IX_Clientes_Doc   ON Clientes(CpfCnpj);

        CREATE TABLE IF NOT EXISTS Equipamentos (
            Id            INTEGER PRIMARY KEY AUTOINCREMENT,
            Descricao     TEXT    NOT NULL DEFAULT '',
            Unidade       TEXT    NOT NULL DEFAULT 'DIÁRIA',
            ValorUnitario REAL    NOT NULL DEFAULT 0,
            Marca         TEXT    NOT NULL DEFAULT '',
            Identificacao TEXT    NOT NULL DEFAULT '',
            Observacao    TEXT    NOT NULL DEFAULT '',
            CriadoEm      TEXT    NOT NULL DEFAULT (datetime('now','localtime'))
        );
        CREATE INDEX IF NOT EXISTS IX_Equipamentos_Desc ON Equipamentos(Descricao);

        CREATE TABLE IF NOT EXISTS Faturas (
            Id                        INTEGER PRIMARY KEY AUTOINCREMENT,
            EmpresaId                 INTEGER NOT NULL,
            Numero                    TEXT    NOT NULL DEFAULT '',
            Sequencial                INTEGER NOT NULL DEFAULT 0,
            Ano                       INTEGER NOT NULL DEFAULT 0,
            DataEmissao               TEXT    NOT NULL DEFAULT '',
            DataSaida                 TEXT    NOT NULL DEFAULT '',
            HoraSaida                 TEXT    NOT NULL DEFAULT '',
            Vencimento                TEXT    NOT NULL DEFAULT '',
            NaturezaOperacao          TEXT    NOT NULL DEFAULT 'LOCAÇÃO',
            Obra                      TEXT    NOT NULL DEFAULT '',
            ClienteId                 INTEGER NOT NULL DEFAULT 0,
            DestNome                  TEXT    NOT NULL DEFAULT '',
            DestCpfCnpj               TEXT    NOT NULL DEFAULT '',
            DestInscricaoEstadual     TEXT    NOT NULL DEFAULT '',
            DestEndereco              TEXT    NOT NULL DEFAULT '',
            DestBairro                TEXT    NOT NULL DEFAULT '',
            DestMunicipio             TEXT    NOT NULL DEFAULT '',
            DestUf                    TEXT    NOT NULL DEFAULT '',
            DestCep                   TEXT    NOT NULL DEFAULT '',
            DestTelefone              TEXT    NOT NULL DEFAULT '',
            ValorTotal                REAL    NOT NULL DEFAULT 0,
            ValorPorExtenso           TEXT    NOT NULL DEFAULT '',
            Medicao                   TEXT    NOT NULL DEFAULT '',
            PeriodoInicio             TEXT    NOT NULL DEFAULT '',
            PeriodoFim                TEXT    NOT NULL DEFAULT '',
            InformacoesComplementares TEXT    NOT NULL DEFAULT '',
            TextoLegal                TEXT    NOT NULL DEFAULT '',
            MostrarTransporte         INTEGER NOT NULL DEFAULT 0,
            TranspNome                TEXT    NOT NULL DEFAULT '',
            TranspCnpj                TEXT    NOT NULL DEFAULT '',
            TranspPlaca               TEXT    NOT NULL DEFAULT '',
            TranspUf                  TEXT    NOT NULL DEFAULT '',
            TranspMunicipio           TEXT    NOT NULL DEFAULT '',
            FretePorConta             TEXT    NOT NULL DEFAULT 'EMITENTE',
            VolQuantidade             TEXT    NOT NULL DEFAULT '',
            VolEspecie                TEXT    NOT NULL DEFAULT '',
            VolPesoBruto              TEXT    NOT NULL DEFAULT '',
            Situacao                  TEXT    NOT NULL DEFAULT 'Rascunho',
            CriadoEm                  TEXT    NOT NULL DEFAULT (datetime('now','localtime')),
            FOREIGN KEY (EmpresaId) REFERENCES Empresas(Id)
        );
        CREATE INDEX IF NOT EXISTS IX_Faturas_Empresa ON Faturas(EmpresaId);
        CREATE INDEX IF NOT EXISTS IX_Faturas_Numero  ON Faturas(Numero);
        CREATE INDEX IF NOT EXISTS IX_Faturas_Data    ON Faturas(DataEmissao);

        CREATE TABLE IF NOT EXISTS FaturaItens (
            Id            INTEGER PRIMARY KEY AUTOINCREMENT,
            FaturaId      INTEGER NOT NULL,
            Ordem         INTEGER NOT NULL DEFAULT 0,
            Descricao     TEXT    NOT NULL DEFAULT '',
            Unidade       TEXT    NOT NULL DEFAULT 'DIÁRIA',
            Quantidade    REAL    NOT NULL DEFAULT 0,
            ValorUnitario REAL    NOT NULL DEFAULT 0,
            ValorTotal    REAL    NOT NULL DEFAULT 0,
            FOREIGN KEY (FaturaId) REFERENCES Faturas(Id) ON DELETE CASCADE
        );
        CREATE INDEX IF NOT EXISTS IX_FaturaItens_Fatura ON FaturaItens(FaturaId);
        """;
}
