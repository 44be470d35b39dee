/*
 * Edit dialog for a rentable catalog item. It writes its fields back into the Equipamento it
 * received on a validated Salvar, and the description is required.
 */
using BravoDex.App.Ui;
using BravoDex.Core.Models;

namespace BravoDex.App;

/// <summary>Cadastro de um item locável do catálogo. Mantém o Id recebido (0 = item novo).</summary>
public sealed class EquipamentoEditForm : EdicaoForm
{
    private readonly Equipamento _e;
    private readonly TextBox _descricao;
    public Equipamento? Resultado { get; private set; }

    public EquipamentoEditForm(Equipamento? equipamento) : base(equipamento is null ? "Novo Item Locado" : "Editar Item Locado", new Size(640, 330))
    {
        _e = equipamento ?? new Equipamento();
        _descricao = Texto("Descrição *", _e.Descricao, v => _e.Descricao = v, 420);
        // This combo is free: the listed units are only suggestions, and any typed text is saved
        // as typed, trimmed.
        Opcoes("Unidade", _e.Unidade, v => _e.Unidade = v, 120, true, "DIÁRIA", "MÊS", "SEMANA", "HORA", "UN", "M³", "KM");
        // Maximum is assigned before Value in the initializer. Negative prices show as 0 because
        // NumericUpDown rejects a Value below its Minimum of 0; for example, -5 appears as 0.00.
        var valor = new NumericUpDown
        {
            Font = UiTheme.Base, DecimalPlaces = 2, Maximum = 99_999_999, ThousandsSeparator = true,
            Value = (decimal)Math.Max(0, _e.ValorUnitario),
        };
        Campos.Controls.Add(UiTheme.Campo("Valor unitário (R$)", valor, 150));
        AoSalvar(() => _e.ValorUnitario = (double)valor.Value);
        Texto("Marca", _e.Marca, v => _e.Marca = v, 200);
        Texto("Identificação (placa, série…)", _e.Identificacao, v => _e.Identificacao = v, 220);
        Texto("Observação", _e.Observacao, v => _e.Observacao = v, 580, linhas: 2);
    }

    protected override bool Validar() => Exigir(_descricao, "a descrição");

    protected override void Confirmar() => Resultado = _e;
}
