/*
 * About dialog that shows the version, the licence state and the installation code, plus a button
 * that opens AtivacaoForm while the copy is not activated. Atualizar rebuilds the state line and
 * the button's visibility from LicencaManager. It runs once at construction and again each time
 * the activation dialog closes.
 */
using BravoDex.App.Licenca;
using BravoDex.App.Ui;
using BravoDex.Core.Servicos;

namespace BravoDex.App;

/// <summary>Versão, situação da licença, código de instalação e o acesso à ativação.</summary>
public sealed class SobreForm : Form
{
    private readonly LicencaManager _licenca;
    private readonly Label _situacao = new() { Font = UiTheme.Negrito, ForeColor = UiTheme.Texto, AutoSize = true, Location = new Point(22, 92) };
    private readonly Button _ativar = UiTheme.ComIcone(UiTheme.BotaoPrimario("Ativar"), "ativar", "🔑", 18, Color.White);

    public SobreForm(LicencaManager licenca)
    {
        _licenca = licenca;
        UiTheme.Dialogo(this, "Sobre", new Size(480, 270));

        Controls.Add(new Label { Text = "Faturas de Locação", Font = UiTheme.TituloFonte, ForeColor = UiTheme.Texto, AutoSize = true, Location = new Point(20, 16) });
        Controls.Add(new Label { Text = "Versão " + AtualizacaoService.VersaoAtual.ToString(3), ForeColor = UiTheme.Sub, AutoSize = true, Location = new Point(22, 56) });
        Controls.Add(_situacao);
        var codigo = UiTheme.Caixa(300);
        codigo.ReadOnly = true;
        codigo.Text = licenca.CodigoInstalacao;
        var campo = UiTheme.Campo("Código de instalação", codigo, 300);
        campo.Location = new Point(20, 126);
        Controls.Add(campo);

        _ativar.Location = new Point(230, 210);
        _ativar.Click += (_, _) =>
        {
            // Passing primeiroAcesso as true gives the voluntary wording and a Cancelar button,
            // and keeps the dialog centred on this one.
            using var f = new AtivacaoForm(_licenca, primeiroAcesso: true);
            f.ShowDialog(this);
            // Atualizar runs whatever the activation dialog returned, so the text reflects the
            // manager's state even after a cancel.
            Atualizar();
        };
        var fechar = UiTheme.BotaoSecundario("Fechar");
        fechar.Location = new Point(360, 210);
        fechar.DialogResult = DialogResult.Cancel;
        CancelButton = fechar;
        Controls.Add(_ativar);
        Controls.Add(fechar);
        Atualizar();
    }

    private void Atualizar()
    {
        // Any state not listed here, such as Adulterado, falls to the last line.
        _situacao.Text = _licenca.Estado switch
        {
            EstadoLicenca.Trial => $"Licença: avaliação — {_licenca.DiasRestantes} dia(s) restante(s)",
            EstadoLicenca.Ativado => "Licença: ✅ ativada",
            EstadoLicenca.Expirado => "Licença: avaliação encerrada",
            _ => "Licença: não foi possível validar",
        };
        // Once the copy is activated the button is hidden, since there is nothing left to
        // activate.
        _ativar.Visible = _licenca.Estado != EstadoLicenca.Ativado;
    }
}
