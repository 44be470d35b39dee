namespace BravoDex.App.Ui;

/// <summary>Recursos visuais das janelas. Não há arte do ícone: a janela usa um ícone em branco.</summary>
public static class Recursos
{
    private static Icon? _icone;

    public static Icon IconeJanela()
    {
        if (_icone is not null) return _icone;
        using var bmp = new Bitmap(32, 32);
        using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
        return _icone = Icon.FromHandle(bmp.GetHicon());
    }
}
