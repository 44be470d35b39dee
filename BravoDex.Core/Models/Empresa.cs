/*
 * Issuing company record whose stored fields feed read-only display values for screens and
 * documents; those derived values skip blank or whitespace parts instead of leaving stray
 * separators, and the CNPJ is masked only when it has a known digit count.
 */
namespace BravoDex.Core.Models;

/// <summary>Emitente (locadora) da fatura. Uma propriedade por coluna da tabela Empresas.</summary>
public sealed class Empresa
{
    public int Id { get; set; }
    public string Cnpj { get; set; } = "";
    public string RazaoSocial { get; set; } = "";
    public string NomeFantasia { get; set; } = "";
    public string InscricaoEstadual { get; set; } = "";
    public string RepresentanteLegal { get; set; } = "";
    public string Logradouro { get; set; } = "";
    public string Numero { get; set; } = "";
    public string Complemento { get; set; } = "";
    public string Bairro { get; set; } = "";
    public string CodigoMunicipio { get; set; } = "";
    public string Municipio { get; set; } = "";
    public string Cep { get; set; } = "";
    public string Uf { get; set; } = "PA";
    public string Telefone { get; set; } = "";
    public string Email { get; set; } = "";
    public string ChavePix { get; set; } = "";
    public string DadosBancarios { get; set; } = "";
    public string LogoPath { get; set; } = "";
    public string CriadoEm { get; set; } = "";

    /// <summary>Nome fantasia quando houver; senão a razão social.</summary>
    public string NomeExibicao => string.IsNullOrWhiteSpace(NomeFantasia) ? RazaoSocial : NomeFantasia;

    /// <summary>Logradouro, número, complemento e bairro, só as partes preenchidas.</summary>
    public string EnderecoLinha => string.Join(", ",
        new[] { Logradouro, Numero, Complemento, Bairro }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// Municipio "Belém" with Uf "PA" gives "Belém - PA"; a blank city leaves just "PA", and both
    /// blank give empty text.
    /// </summary>
    public string CidadeUf => string.Join(" - ", new[] { Municipio, Uf }.Where(s => !string.IsNullOrWhiteSpace(s)));

    /// <summary>
    /// Only the digits are counted: 14 give the CNPJ mask, 11 the CPF mask, and any other count
    /// returns Cnpj unchanged.
    /// </summary>
    public string DocumentoFormatado => Formatadores.CpfCnpj(Cnpj);
}
