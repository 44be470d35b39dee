/*
 * Exercises the backup, restore and CSV export services against the temporary database that
 * BancoTemporario sets up. EmpresaRepositorio is used to see what a restore actually did. Restore
 * is checked both for rolling data back and for refusing files that are missing or have no Faturas
 * table, while leaving the current data in place.
 */
using System.Text;
using BravoDex.Core.Data;
using BravoDex.Core.Models;
using BravoDex.Core.Servicos;
using Microsoft.Data.Sqlite;

namespace BravoDex.Tests;

public class ServicosTests : BancoTemporario
{
    [Fact]
    public void Backup_exporta_e_restaura_o_banco()
    {
        var repo = new EmpresaRepositorio();
        repo.Inserir(new Empresa { RazaoSocial = "Antes do backup" });

        // The timestamp 2026-12-14 08:05:09 becomes the file suffix 2026-12-14_080509, so the file
        // name comes from the time passed in.
        var arq = Backup.Exportar(Path.Combine(Pasta, "copias"), new DateTime(2026, 12, 14, 8, 5, 9));
        Assert.EndsWith("BravoDex_backup_2026-12-14_080509.db", arq);

        repo.Inserir(new Empresa { RazaoSocial = "Depois do backup" });
        // Restoring after the second insert must remove it, leaving only the company saved before
        // the export.
        Backup.Restaurar(arq);

        Assert.Equal("Antes do backup", repo.Listar().Single().RazaoSocial);
    }

    [Fact]
    public void Backup_recusa_arquivo_sem_a_tabela_Faturas_e_arquivo_inexistente()
    {
        var outro = Path.Combine(Pasta, "outro.db");
        // Builds a valid SQLite file whose only table is Qualquer. The connection is disposed at
        // the end of the block.
        using (var con = new SqliteConnection("Data Source=" + outro))
        {
            con.Open();
            using var cmd = con.CreateCommand();
            cmd.CommandText = "CREATE TABLE Qualquer (Id INTEGER)";
            cmd.ExecuteNonQuery();
        }
        new EmpresaRepositorio().Inserir(new Empresa { RazaoSocial = "Mantida" });

        Assert.Throws<InvalidOperationException>(() => Backup.Restaurar(outro));
        Assert.Throws<FileNotFoundException>(() => Backup.Restaurar(Path.Combine(Pasta, "nao-existe.db")));
        // Both refused restores must leave the existing record untouched.
        Assert.Equal("Mantida", new EmpresaRepositorio().Listar().Single().RazaoSocial);
    }

    [Fact]
    public void ExportarCsv_escreve_cabecalho_linhas_escapadas_e_total()
    {
        var faturas = new List<FaturaResumo>
        {
            new() { Numero = "2026-001", DataEmissao = "2026-01-05", EmitenteNome = "Locadora", DestNome = "Obra \"Sul\"", Obra = "Ponte; norte", ValorTotal = 1234.5, Situacao = "Rascunho" },
            new() { Numero = "2026-002", DataEmissao = "2026-01-06", ValorTotal = 0.25 },
        };
        var arq = Path.Combine(Pasta, "f.csv");

        RelatorioExport.ExportarCsv(faturas, arq);

        var bytes = File.ReadAllBytes(arq);
        // The file must begin with the UTF-8 byte order mark.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
        var linhas = File.ReadAllLines(arq, Encoding.UTF8);
        Assert.Equal("Numero;Emissao;Emitente;Cliente;Obra;Valor;Situacao", linhas[0]);
        Assert.Equal("\"2026-001\";\"05/01/2026\";\"Locadora\";\"Obra \"\"Sul\"\"\";\"Ponte; norte\";1234,50;\"Rascunho\"", linhas[1]);
        // Index 3 is the total row after the header and the two data rows. It holds 1234.5 + 0.25
        // = 1234,75, with TOTAL placed under the Obra column.
        Assert.Equal(";;;;TOTAL;1234,75;", linhas[3]);
    }
}
