/*
 * Contact dialog listing three clickable support channels. Each link opens through Abrir, which is
 * public and static so other screens can call it too.
 */
using System.Diagnostics;
using BravoDex.App.Ui;

namespace BravoDex.App;

/// <summary>Canais de suporte do fornecedor (os mesmos do rodapé da Central de Ajuda).</summary>
public sealed class SuporteForm : Form
{
    public SuporteForm()
    {
        UiTheme.Dialogo(this, "Suporte / Contato", new Size(460, 250));

        Controls.Add(new Label { Text = "Suporte", Font = UiTheme.TituloFonte, ForeColor = UiTheme.Texto, AutoSize = true, Location = new Point(20, 16) });
        Controls.Add(new Label { Text = "Fale com a gente por um destes canais:", ForeColor = UiTheme.Sub, AutoSize = true, Location = new Point(22, 56) });
        Controls.Add(Link("💬  WhatsApp (00) 90000-0000", "https://wa.me/5500900000000", UiTheme.Verde, 90));
        Controls.Add(Link("✉️  contato@vertice-sistemas.example", "mailto:contato@vertice-sistemas.example", UiTheme.Primaria, 122));
        Controls.Add(Link("🌐  vertice-sistemas.example", "https://vertice-sistemas.example", UiTheme.Primaria, 154));
        var fechar = UiTheme.BotaoSecundario("Fechar");
        fechar.Location = new Point(330, 196);
        fechar.DialogResult = DialogResult.Cancel;
        CancelButton = fechar;
        Controls.Add(fechar);
    }

    /// <summary>
    /// Every link sits at x 22 and the caller passes its y, 32 px apart. The same color is used for
    /// the normal and active states, so clicking does not recolor the link.
    /// </summary>
    private static LinkLabel Link(string texto, string url, Color cor, int y)
    {
        var lk = new LinkLabel { Text = texto, AutoSize = true, Font = new Font("Segoe UI", 10.5f), LinkColor = cor, ActiveLinkColor = cor, Location = new Point(22, y) };
        lk.LinkClicked += (_, _) => Abrir(url);
        return lk;
    }

    /// <summary>Abre o link com o programa que o sistema associa a ele; avisa quando não há nenhum.</summary>
    public static void Abrir(string url)
    {
        try
        {
            // UseShellExecute lets the system choose the handler for a web or mail link instead of
            // treating the url as a program to run.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // Any failure, such as having no associated handler, is shown with the url and the
            // exception message and is not rethrown.
            MessageBox.Show($"Não foi possível abrir o link:\n\n{url}\n\n{ex.Message}", "Suporte",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
