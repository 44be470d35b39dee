/*
 * Draws each emoji into a square bitmap of the requested size and caches it, so repeated requests
 * share the same Image instance.
 */
namespace BravoDex.App.Ui;

/// <summary>Não há arquivos de ícone: cada ícone é o emoji que a tela indica, desenhado no tamanho pedido.</summary>
public static class Icones
{
    private static readonly Dictionary<(string, int), Image> Cache = new();

    public static Image Obter(string slug, string emoji, int tamanho)
    {
        // The key is slug plus size, not the emoji: a later call with the same slug and size
        // returns the first bitmap even if it passes a different emoji.
        if (Cache.TryGetValue((slug, tamanho), out var img)) return img;
        var bmp = new Bitmap(tamanho, tamanho);
        using (var g = Graphics.FromImage(bmp))
        using (var fonte = new Font("Segoe UI Emoji", tamanho * 0.7f, GraphicsUnit.Pixel))
        using (var pincel = new SolidBrush(UiTheme.Texto))
        {
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            var formato = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            g.DrawString(emoji, fonte, pincel, new RectangleF(0, 0, tamanho, tamanho), formato);
        }
        return Cache[(slug, tamanho)] = bmp;
    }
}
