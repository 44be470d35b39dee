namespace BravoDex.Core.Models;

/// <summary>Item do catálogo de bens locáveis.</summary>
public sealed class Equipamento
{
    public int Id { get; set; }
    public string Descricao { get; set; } = "";
    public string Unidade { get; set; } = "DIÁRIA";
    public double ValorUnitario { get; set; }
    public string Marca { get; set; } = "";
    public string Identificacao { get; set; } = "";
    public string Observacao { get; set; } = "";
    public string CriadoEm { get; set; } = "";

    public string ValorFormatado => Formatadores.MoedaRs(ValorUnitario);

    /// <summary>Descrição usada no item da fatura: descrição, marca e identificação preenchidas.</summary>
    public string Resumo => string.Join(" - ",
        new[] { Descricao, Marca, Identificacao }.Where(s => !string.IsNullOrWhiteSpace(s)));
}
