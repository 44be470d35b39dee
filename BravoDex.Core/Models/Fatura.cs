/*
 * Invoice header that carries its own copy of the recipient (Dest*) and carrier (Transp*) data,
 * plus its item lines and some derived display values. Dates stay as ISO text and are turned into
 * Brazilian format only when read through the Br properties, which give back any text that is not
 * yyyy-MM-dd unchanged. MedicaoNumero and ResumoMedicao are both derived from the free-text
 * Medicao label, and ResumoMedicao also uses the period fields.
 */
namespace BravoDex.Core.Models;

/// <summary>Fatura de locação. Uma propriedade por coluna da tabela Faturas; datas em texto AAAA-MM-DD.</summary>
public sealed class Fatura
{
    public int Id { get; set; }
    public int EmpresaId { get; set; }
    public string Numero { get; set; } = "";
    public int Sequencial { get; set; }
    public int Ano { get; set; }
    public string DataEmissao { get; set; } = "";
    public string DataSaida { get; set; } = "";
    public string HoraSaida { get; set; } = "";
    public string Vencimento { get; set; } = "";
    public string NaturezaOperacao { get; set; } = "LOCAÇÃO";
    public string Obra { get; set; } = "";
    public int ClienteId { get; set; }
    public string DestNome { get; set; } = "";
    public string DestCpfCnpj { get; set; } = "";
    public string DestInscricaoEstadual { get; set; } = "";
    public string DestEndereco { get; set; } = "";
    public string DestBairro { get; set; } = "";
    public string DestMunicipio { get; set; } = "";
    public string DestUf { get; set; } = "";
    public string DestCep { get; set; } = "";
    public string DestTelefone { get; set; } = "";
    public double ValorTotal { get; set; }
    public string ValorPorExtenso { get; set; } = "";
    /// <summary>Rótulo da medição, p.ex. "6ª Medição"; vazio quando não há.</summary>
    public string Medicao { get; set; } = "";
    public string PeriodoInicio { get; set; } = "";
    public string PeriodoFim { get; set; } = "";
    public string InformacoesComplementares { get; set; } = "";
    public string TextoLegal { get; set; } = "";
    public bool MostrarTransporte { get; set; }
    public string TranspNome { get; set; } = "";
    public string TranspCnpj { get; set; } = "";
    public string TranspPlaca { get; set; } = "";
    public string TranspUf { get; set; } = "";
    public string TranspMunicipio { get; set; } = "";
    public string FretePorConta { get; set; } = "EMITENTE";
    public string VolQuantidade { get; set; } = "";
    public string VolEspecie { get; set; } = "";
    public string VolPesoBruto { get; set; } = "";
    public string Situacao { get; set; } = "Rascunho";
    public string CriadoEm { get; set; } = "";

    /// <summary>
    /// Starts as an empty list rather than null, so lines can be added straight away.
    /// </summary>
    public List<FaturaItem> Itens { get; set; } = new();

    public string DataEmissaoBr => Formatadores.DataBr(DataEmissao);
    /// <summary>
    /// False for empty or blank text; in that case VencimentoBr just returns the same text.
    /// </summary>
    public bool TemVencimento => !string.IsNullOrWhiteSpace(Vencimento);
    public string VencimentoBr => Formatadores.DataBr(Vencimento);

    /// <summary>Número da medição lido do início do rótulo ("6ª Medição" → 6); 0 quando não há.</summary>
    public int MedicaoNumero
    {
        get
        {
            // Only digits at the very start count after trimming: " 12ª Medição" gives "12", so
            // 12. "Medição 6" gives an empty string, which fails TryParse, so 0; a digit run too
            // long for int also gives 0.
            var digitos = new string(Medicao.TrimStart().TakeWhile(char.IsDigit).ToArray());
            return int.TryParse(digitos, out var n) ? n : 0;
        }
    }

    /// <summary>Medição e período com o total de dias (as duas pontas contam),
    /// p.ex. "6ª Medição – Período 01/12/2025 a 11/12/2025 (11 dias)".</summary>
    public string ResumoMedicao
    {
        get
        {
            var partes = new List<string>();
            if (!string.IsNullOrWhiteSpace(Medicao)) partes.Add(Medicao.Trim());
            // Both dates must parse; if either one fails, the period part is dropped and only the
            // label remains, or empty text when there is no label either.
            if (DateTime.TryParse(PeriodoInicio, out var ini) && DateTime.TryParse(PeriodoFim, out var fim))
            {
                // Both ends count: 01/12 to 11/12 is 10 + 1 = 11 days, and the same day is 1. An
                // end before the start gives 0 or less, and then the day count is left out.
                var dias = (fim.Date - ini.Date).Days + 1;
                var periodo = $"Período {ini:dd/MM/yyyy} a {fim:dd/MM/yyyy}";
                partes.Add(dias > 0 ? $"{periodo} ({dias} dia{(dias == 1 ? "" : "s")})" : periodo);
            }
            return string.Join(" – ", partes);
        }
    }
}
