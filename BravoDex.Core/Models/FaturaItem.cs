namespace BravoDex.Core.Models;

/// <summary>Linha de equipamento locado na fatura.</summary>
public sealed class FaturaItem
{
    public int Id { get; set; }
    public int FaturaId { get; set; }
    public int Ordem { get; set; }
    public string Descricao { get; set; } = "";
    public string Unidade { get; set; } = "DIÁRIA";
    public double Quantidade { get; set; }
    public double ValorUnitario { get; set; }
    public double ValorTotal { get; set; }

    /// <summary>Valor total = quantidade × valor unitário, arredondado em centavos.</summary>
    public void Recalcular() =>
        ValorTotal = Math.Round(Quantidade * ValorUnitario, 2, MidpointRounding.AwayFromZero);
}
