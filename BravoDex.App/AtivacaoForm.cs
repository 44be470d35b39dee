/*
 * Builds a fixed-size activation dialog that shows the installation code read-only and checks a
 * typed serial against the LicencaManager passed in. The primeiroAcesso flag picks the warning
 * text and the cancel button's label, and decides whether the window centres on the screen.
 * Pressing Ativar or Enter calls LicencaManager.Ativar. A valid serial closes the dialog with OK,
 * and any other serial keeps it open.
 */
using BravoDex.App.Licenca;
using BravoDex.App.Ui;

namespace BravoDex.App;

/// <summary>Ativação: mostra o código de instalação e confere o serial informado.</summary>
public sealed class AtivacaoForm : Form
{
    private readonly LicencaManager _licenca;
    private readonly TextBox _serial = UiTheme.Caixa(300);

    /// <param name="primeiroAcesso">false quando a tela é exigida para entrar (avaliação encerrada).</param>
    public AtivacaoForm(LicencaManager licenca, bool primeiroAcesso)
    {
        _licenca = licenca;
        UiTheme.Dialogo(this, "Ativação", new Size(500, 330));
        // Exigida na entrada, ainda não há janela principal para centralizar.
        if (!primeiroAcesso) StartPosition = FormStartPosition.CenterScreen;

        // There are three messages. A voluntary visit gets the plain prompt. When the dialog is
        // required, Adulterado gets the validation-failure text and every other state, such as
        // Expirado, gets the trial-ended text.
        var aviso = primeiroAcesso
            ? "Informe o serial recebido para ativar esta instalação."
            : licenca.Estado == EstadoLicenca.Adulterado
                ? "Não foi possível validar a licença desta instalação.\nInforme o serial para continuar."
                : "O período de avaliação terminou.\nInforme o serial para continuar usando o sistema.";
        Controls.Add(new Label { Text = "Ativar o sistema", Font = UiTheme.TituloFonte, ForeColor = UiTheme.Texto, AutoSize = true, Location = new Point(20, 16) });
        Controls.Add(new Label { Text = aviso, ForeColor = UiTheme.Sub, AutoSize = true, Location = new Point(22, 58) });

        var codigo = UiTheme.Caixa(300);
        // The box is read-only so the code can be selected and copied for support but not changed.
        codigo.ReadOnly = true;
        codigo.Text = licenca.CodigoInstalacao;
        var campoCodigo = UiTheme.Campo("Código de instalação (envie ao suporte)", codigo, 300);
        campoCodigo.Location = new Point(20, 108);
        Controls.Add(campoCodigo);
        var campoSerial = UiTheme.Campo("Serial", _serial, 300);
        campoSerial.Location = new Point(20, 168);
        Controls.Add(campoSerial);

        var ativar = UiTheme.ComIcone(UiTheme.BotaoPrimario("Ativar"), "ativar", "🔑", 18, Color.White);
        ativar.Location = new Point(250, 262);
        ativar.Click += (_, _) => Ativar();
        var sair = UiTheme.BotaoSecundario(primeiroAcesso ? "Cancelar" : "Sair");
        sair.Location = new Point(380, 262);
        // Only this button closes the dialog with Cancel; Ativar sets OK itself, and only after a
        // valid serial.
        sair.DialogResult = DialogResult.Cancel;
        AcceptButton = ativar;
        CancelButton = sair;
        Controls.Add(ativar);
        Controls.Add(sair);
    }

    private void Ativar()
    {
        // When the serial is rejected, the dialog stays open with focus back on the serial field,
        // so the user can correct it and try again.
        if (!_licenca.Ativar(_serial.Text))
        {
            MessageBox.Show(this, "Serial inválido para este código de instalação.", "Ativação",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
            _serial.Focus();
            return;
        }
        MessageBox.Show(this, "Sistema ativado. Obrigado!", "Ativação", MessageBoxButtons.OK, MessageBoxIcon.Information);
        DialogResult = DialogResult.OK;
        Close();
    }
}
