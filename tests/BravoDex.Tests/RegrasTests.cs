/*
 * Table-driven checks of the Brazilian formatting rules, none of which need a database or a file.
 * They cover amounts written out in words with the R$ prefix; currency, quantity, date, CEP and
 * CPF/CNPJ formatting; and the measurement summary that Fatura builds from its period.
 */
using BravoDex.Core.Models;

namespace BravoDex.Tests;

public class RegrasTests
{
    /// <summary>
    /// The cases cover singular forms (um real, um centavo), the "e" joining rules as in dois mil e
    /// quinze, and million groups such as um milhão e mil. The values arrive as double, so 101.5
    /// must come out as cinquenta centavos.
    /// </summary>
    [Theory]
    [InlineData(0, "R$ 0,00 (zero reais)")]
    [InlineData(1, "R$ 1,00 (um real)")]
    [InlineData(0.01, "R$ 0,01 (um centavo)")]
    [InlineData(100, "R$ 100,00 (cem reais)")]
    [InlineData(101.5, "R$ 101,50 (cento e um reais e cinquenta centavos)")]
    [InlineData(1000, "R$ 1.000,00 (mil reais)")]
    [InlineData(1250.75, "R$ 1.250,75 (mil duzentos e cinquenta reais e setenta e cinco centavos)")]
    [InlineData(2015, "R$ 2.015,00 (dois mil e quinze reais)")]
    [InlineData(1000000, "R$ 1.000.000,00 (um milhão de reais)")]
    [InlineData(2300000, "R$ 2.300.000,00 (dois milhões e trezentos mil reais)")]
    [InlineData(1001000, "R$ 1.001.000,00 (um milhão e mil reais)")]
    public void ValorPorExtenso_escreve_reais_e_centavos(double valor, string esperado) =>
        Assert.Equal(esperado, ValorPorExtenso.ComPrefixo(valor));

    [Fact]
    public void Formatadores_seguem_o_padrao_brasileiro()
    {
        // 1234567.891 is rounded to two decimals, with dots between thousands and a comma before
        // the decimals. Quantidade shows no decimal part when it is zero.
        Assert.Equal("R$ 1.234.567,89", Formatadores.MoedaRs(1234567.891));
        Assert.Equal("1,5", Formatadores.Quantidade(1.5));
        Assert.Equal("2", Formatadores.Quantidade(2));
        Assert.Equal("01/12/2025", Formatadores.DataBr("2025-12-01"));
        // Empty or too-short input comes back unchanged, as the CEP and CPF/CNPJ cases below also
        // show.
        Assert.Equal("", Formatadores.DataBr(""));
        Assert.Equal("68000-123", Formatadores.Cep("68000123"));
        Assert.Equal("680", Formatadores.Cep("680"));
        Assert.Equal("123.456.789-09", Formatadores.CpfCnpj("12345678909"));
        Assert.Equal("11.222.333/0001-81", Formatadores.CpfCnpj("11222333000181"));
        Assert.Equal("123", Formatadores.CpfCnpj("123"));
    }

    [Fact]
    public void Fatura_le_medicao_e_resume_o_periodo_com_os_dias()
    {
        var f = new Fatura { Medicao = "6ª Medição", PeriodoInicio = "2025-12-01", PeriodoFim = "2025-12-11" };
        // MedicaoNumero reads the leading number of Medicao, so "6ª Medição" gives 6. An invoice
        // with no Medicao gives 0.
        Assert.Equal(6, f.MedicaoNumero);
        Assert.Equal("6ª Medição – Período 01/12/2025 a 11/12/2025 (11 dias)", f.ResumoMedicao);

        Assert.Equal(0, new Fatura().MedicaoNumero);
        // The summary stays empty unless both ends of the period are set.
        Assert.Equal("", new Fatura { PeriodoInicio = "2025-12-01" }.ResumoMedicao);
        // Without Medicao the summary starts at "Período", and a one-day period uses the singular
        // "dia".
        Assert.Equal("Período 01/12/2025 a 01/12/2025 (1 dia)", new Fatura { PeriodoInicio = "2025-12-01", PeriodoFim = "2025-12-01" }.ResumoMedicao);
    }
}
