/*
 * Dialog for the carrier and volume data of a Fatura. It writes straight into the object it
 * received when Salvar runs, and Cancel leaves that object untouched.
 */
using BravoDex.App.Ui;
using BravoDex.Core.Models;

namespace BravoDex.App;

/// <summary>Transportador e volumes da fatura; grava na própria fatura recebida ao salvar.</summary>
public sealed class TransporteForm : EdicaoForm
{
    public TransporteForm(Fatura f) : base("Transporte / Volumes", new Size(720, 330))
    {
        // The 400 px right margin leaves no room beside the checkbox, so the flow starts the
        // carrier fields on the next row.
        var incluir = new CheckBox { Text = "Incluir no PDF", Checked = f.MostrarTransporte, AutoSize = true, Font = UiTheme.Negrito, Margin = new Padding(2, 4, 400, 10) };
        Campos.Controls.Add(incluir);
        AoSalvar(() => f.MostrarTransporte = incluir.Checked);
        Texto("Transportador (nome / razão social)", f.TranspNome, v => f.TranspNome = v, 360);
        Texto("CNPJ / CPF", f.TranspCnpj, v => f.TranspCnpj = v, 180);
        Texto("Placa do veículo", f.TranspPlaca, v => f.TranspPlaca = v, 120);
        Texto("UF", f.TranspUf, v => f.TranspUf = v.ToUpperInvariant(), 50);
        Texto("Município", f.TranspMunicipio, v => f.TranspMunicipio = v, 220);
        // This list is not free: a stored value outside the two options shows as the first one,
        // EMITENTE.
        Opcoes("Frete por conta", f.FretePorConta, v => f.FretePorConta = v, 160, false, "EMITENTE", "DESTINATÁRIO");
        Texto("Quantidade de volumes", f.VolQuantidade, v => f.VolQuantidade = v, 150);
        Texto("Espécie", f.VolEspecie, v => f.VolEspecie = v, 180);
        Texto("Peso bruto", f.VolPesoBruto, v => f.VolPesoBruto = v, 120);
    }

    /// <summary>
    /// There is nothing to publish, because the caller already holds the Fatura that was edited.
    /// </summary>
    protected override void Confirmar() { }
}
