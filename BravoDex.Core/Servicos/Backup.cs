using System.IO;
using Microsoft.Data.Sqlite;

namespace BravoDex.Core.Servicos;

public static class Backup
{
    /// <summary>Copia o banco atual para a pasta informada com o nome BravoDex_backup_AAAA-MM-DD_HHmmss.db.</summary>
    public static string Exportar(string pastaDestino, DateTime agora)
    {
        Directory.CreateDirectory(pastaDestino);
        // Releases pooled handles before reading the file, so the copy sees a closed database.
        LiberarConexoes();
        var nome = $"BravoDex_backup_{agora:yyyy-MM-dd_HHmmss}.db";
        var destino = Path.Combine(pastaDestino, nome);
        // Overwrites a file of the same name, which only happens when two exports fall in the same
        // second.
        File.Copy(Data.Db.Caminho, destino, true);
        return destino;
    }

    /// <summary>Valida que o arquivo é um backup válido (existe e contém a tabela Faturas) e o copia para o banco em uso.</summary>
    public static void Restaurar(string arquivoBackup)
    {
        if (!File.Exists(arquivoBackup)) throw new FileNotFoundException("Arquivo de backup não encontrado.", arquivoBackup);

        // Read-only mode keeps the check from creating or changing the chosen file.
        var csb = new SqliteConnectionStringBuilder { DataSource = arquivoBackup, Mode = SqliteOpenMode.ReadOnly };
        using (var conn = new SqliteConnection(csb.ToString()))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            // Only the Faturas table is checked; any SQLite file that has it passes.
            cmd.CommandText = "SELECT count(*) FROM sqlite_master WHERE type='table' AND name='Faturas'";
            var count = Convert.ToInt64(cmd.ExecuteScalar());
            if (count == 0) throw new InvalidOperationException("O arquivo selecionado não é um backup válido do Sistema Alfa.");
        } // conexão fecha aqui, liberando o arquivo

        // Must run after the validation connection is disposed, otherwise that connection's pooled
        // handle can keep the file locked during the overwrite.
        LiberarConexoes();
        File.Copy(arquivoBackup, Data.Db.Caminho, true);
    }

    /// <summary>Desfaz o pool do provedor e força o GC para o handle do SQLite do processo atual
    /// soltar o arquivo antes de sobrescrevê-lo/copiá-lo — mesmo após o using disposar.</summary>
    private static void LiberarConexoes()
    {
        SqliteConnection.ClearAllPools();
        GC.Collect();
        GC.WaitForPendingFinalizers();
    }
}
