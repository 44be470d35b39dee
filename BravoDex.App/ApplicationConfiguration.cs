namespace BravoDex.App;

/// <summary>Padrões do Windows Forms que o .NET Framework não gera sozinho.</summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
