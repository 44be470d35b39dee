/*
 * Plain mutable record that Dapper fills from, and binds as parameters into, the SQL in
 * ClienteRepositorio by property name; every string starts empty rather than null, and TipoPessoa
 * starts as the legal-entity code.
 */
namespace BravoDex.Core.Models;

/// <summary>Cliente (locatário). Uma propriedade por coluna da tabela Clientes.</summary>
public sealed class Cliente
{
    public int Id { get; set; }
    /// <summary>"J" = pessoa jurídica (CNPJ), "F" = pessoa física (CPF).</summary>
    public string TipoPessoa { get; set; } = "J";
    public string CpfCnpj { get; set; } = "";
    public string InscricaoEstadual { get; set; } = "";
    public string RazaoSocial { get; set; } = "";
    public string Fantasia { get; set; } = "";
    public string RepresentanteLegal { get; set; } = "";
    public string Logradouro { get; set; } = "";
    public string Numero { get; set; } = "";
    public string Complemento { get; set; } = "";
    public string Bairro { get; set; } = "";
    public string CodMunicipio { get; set; } = "";
    public string Municipio { get; set; } = "";
    public string Cep { get; set; } = "";
    public string Uf { get; set; } = "";
    public string Telefone { get; set; } = "";
    public string Email { get; set; } = "";
    /// <summary>
    /// Only read back: Inserir and Atualizar leave this column out, so a value set here is never
    /// saved.
    /// </summary>
    public string CriadoEm { get; set; } = "";
}
