/*
 * Gives each test its own Db.Caminho inside a GUID-named temporary folder and calls Db.Inicializar
 * on it. Dispose clears the Sqlite connection pools so no pooled connection holds the file, then
 * deletes the folder and ignores any failure.
 */
using BravoDex.Core.Data;

namespace BravoDex.Tests;

/// <summary>Cada teste num arquivo .db novo, numa pasta temporária própria.</summary>
public abstract class BancoTemporario : IDisposable
{
    protected readonly string Pasta = Path.Combine(Path.GetTempPath(), "bravodex-testes", Guid.NewGuid().ToString("N"));

    protected BancoTemporario()
    {
        Db.Caminho = Path.Combine(Pasta, "bravodex.db");
        Db.Inicializar();
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Pasta, true); } catch { }
    }
}
