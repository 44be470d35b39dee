using BravoDex.App.Licenca;
using BravoDex.Core.Data;

namespace BravoDex.App;

static class Program
{
    /// <summary>Gerente de licença vigente (teste/plena).</summary>
    public static LicencaManager Licenca { get; private set; } = null!;

    [STAThread]
    static void Main()
    {
        ApplicationConfiguration.Initialize();
        try
        {
            Db.Inicializar();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Falha ao inicializar o banco de dados:\n\n" + ex.Message,
                "Horizon Locação", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Exits before the license check and main window when the database fails to start.
            return;
        }

        Licenca = new LicencaManager();
        if (!GarantirLicenca())
        {
            return;
        }

        Application.Run(new MainForm());
    }

    /// <summary>Somente libera a entrada quando o teste é válido ou a licença é plena.
    /// Com teste vencido e sem chave, exige informar o código antes de abrir o sistema.</summary>
    private static bool GarantirLicenca()
    {
        if (Licenca.PodeUsar)
        {
            return true;
        }
        using var dlg = new AtivacaoForm(Licenca, primeiroAcesso: false);
        dlg.ShowDialog();
        // The dialog result is ignored and the license is re-read, so closing the dialog without a
        // valid code returns false and the program ends.
        return Licenca.PodeUsar;
    }
}
