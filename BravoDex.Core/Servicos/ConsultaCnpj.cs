using System.Net;
using System.Text.Json;

namespace BravoDex.Core.Servicos;

/// <summary>Dados cadastrais de uma empresa vindos da consulta por CNPJ. Todos os campos são opcionais (string.Empty quando ausentes).</summary>
public sealed class DadosCnpj
{
    public string RazaoSocial { get; set; } = "";
    public string NomeFantasia { get; set; } = "";
    public string Logradouro { get; set; } = "";
    public string Numero { get; set; } = "";
    public string Complemento { get; set; } = "";
    public string Bairro { get; set; } = "";
    public string Municipio { get; set; } = "";
    public string Uf { get; set; } = "";
    public string Cep { get; set; } = "";
    public string Telefone { get; set; } = "";
    public string Email { get; set; } = "";
    public string Situacao { get; set; } = "";
}

/// <summary>
/// Consulta o cadastro aberto de empresa por CNPJ, tentando BrasilAPI, ReceitaWS e CNPJ.ws em ordem.
/// </summary>
public static class ConsultaCnpj
{
    private static readonly HttpClient Http = CriarClient();

    private sealed class CnpjNaoEncontradoException : Exception { }

    private static HttpClient CriarClient()
    {
        var c = new HttpClient { Timeout = TimeSpan.FromSeconds(12) };
        c.DefaultRequestHeaders.UserAgent.ParseAdd("BravoDex/1.0 (+locacao.example)");
        c.DefaultRequestHeaders.Accept.ParseAdd("application/json");
        return c;
    }

    /// <summary>Busca dados cadastrais do CNPJ. Tenta 3 fontes em ordem: BrasilAPI, ReceitaWS, CNPJ.ws.
    /// Para na primeira que devolve CNPJ válido (404 = fim, não tenta as próximas). Resiliência com redundância cruzada:
    /// 3 serviços independentes = menor chance de todos cairem ao mesmo tempo.</summary>
    public static async Task<DadosCnpj> BuscarAsync(string cnpj)
    {
        // Punctuation is stripped, so "12.345.678/0001-90" and "12345678000190" are the same
        // query; check digits are not verified.
        var d = new string(cnpj.Where(char.IsDigit).ToArray());
        if (d.Length != 14) throw new InvalidOperationException("Informe um CNPJ válido (14 dígitos) para consultar.");

        var fontes = new (string nome, Func<string, Task<DadosCnpj?>> chamar)[]
        {
            ("BrasilAPI", BrasilApi),
            ("ReceitaWS", ReceitaWs),
            ("CNPJ.ws", CnpjWs),
        };

        var erros = new List<string>();
        // Order matters: the first source that answers with a non-empty RazaoSocial wins, and the
        // later sources are never called.
        foreach (var (nome, chamar) in fontes)
        {
            try
            {
                var dados = await chamar(d);
                if (dados is not null && !string.IsNullOrWhiteSpace(dados.RazaoSocial)) return dados;
                // Se devolveu null/vazio, tenta próxima (pode ser 404 silencioso em uma, válido em outra)
            }
            catch (CnpjNaoEncontradoException)
            {
                // 404 em uma fonte = CNPJ não existe. Para com mensagem clara.
                throw new InvalidOperationException("CNPJ não encontrado na base pública.");
            }
            catch (Exception ex)
            {
                // Transitório (timeout/rede/limite) em uma fonte: registra e tenta próxima.
                erros.Add($"{nome}: {ex.Message}");
            }
        }

        // Todos falharam (transitório, não 404 definitivo) → mensagem genérica
        throw new InvalidOperationException(
            "Não foi possível consultar o CNPJ agora (todos os serviços estão no limite ou indisponíveis).\n" +
            "Aguarde alguns segundos e tente de novo, ou preencha os dados manualmente.\n\n" +
            string.Join("\n", erros));
    }

    /// <summary>Consulta direto da fonte BrasilAPI. 404 lança CnpjNaoEncontradoException (fim da linha).</summary>
    private static async Task<DadosCnpj> BrasilApi(string d)
    {
        var resp = await Http.GetAsync($"{Base("https://brasilapi.com.br")}/api/cnpj/v1/{d}");
        // Must be checked before GarantirOk, which would otherwise turn 404 into a generic error
        // and the next source would be tried.
        if (resp.StatusCode == HttpStatusCode.NotFound) throw new CnpjNaoEncontradoException();
        GarantirOk(resp);
        using var doc = await LerJson(resp);
        var r = doc.RootElement;

        return new DadosCnpj
        {
            RazaoSocial = Texto(r, "razao_social"),
            NomeFantasia = Texto(r, "nome_fantasia"),
            Logradouro = Texto(r, "logradouro"),
            Numero = TextoOuNumero(r, "numero"),
            Complemento = Texto(r, "complemento"),
            Bairro = Texto(r, "bairro"),
            Municipio = Texto(r, "municipio"),
            Uf = Texto(r, "uf"),
            Cep = TextoOuNumero(r, "cep"),
            Telefone = Texto(r, "ddd_telefone_1"),
            Email = Texto(r, "email"),
            Situacao = Texto(r, "descricao_situacao_cadastral"),
        };
    }

    /// <summary>Consulta direto da fonte ReceitaWS. 404/not-found lança CnpjNaoEncontradoException.</summary>
    private static async Task<DadosCnpj> ReceitaWs(string d)
    {
        var resp = await Http.GetAsync($"{Base("https://receitaws.com.br")}/v1/cnpj/{d}");
        // Here a 404 goes through GarantirOk and counts as transient; only a "status":"ERROR" body
        // counts as not found.
        GarantirOk(resp);
        using var doc = await LerJson(resp);
        var r = doc.RootElement;

        // ReceitaWS usa campo "status" = "ERROR" quando não encontra
        if (Texto(r, "status").Equals("ERROR", StringComparison.OrdinalIgnoreCase))
        {
            // Any error message containing "não" is taken as not found; other error messages go on
            // to the next source.
            if (Texto(r, "message").Contains("não", StringComparison.OrdinalIgnoreCase))
                throw new CnpjNaoEncontradoException();
            throw new InvalidOperationException(Texto(r, "message"));
        }

        return new DadosCnpj
        {
            RazaoSocial = Texto(r, "nome"),
            NomeFantasia = Texto(r, "fantasia"),
            Logradouro = Texto(r, "logradouro"),
            Numero = TextoOuNumero(r, "numero"),
            Complemento = Texto(r, "complemento"),
            Bairro = Texto(r, "bairro"),
            Municipio = Texto(r, "municipio"),
            Uf = Texto(r, "uf"),
            Cep = TextoOuNumero(r, "cep"),
            Telefone = Texto(r, "telefone"),
            Email = Texto(r, "email"),
            Situacao = Texto(r, "situacao"),
        };
    }

    /// <summary>Consulta direto da fonte CNPJ.ws. 404 lança CnpjNaoEncontradoException.
    /// Estrutura: estabelecimento aninhado (tipo_logradouro, logradouro, numero, bairro, cep, cidade.nome, estado.sigla, ddd1/telefone1).</summary>
    private static async Task<DadosCnpj> CnpjWs(string d)
    {
        var resp = await Http.GetAsync($"{Base("https://publica.cnpj.ws")}/cnpj/{d}");
        if (resp.StatusCode == HttpStatusCode.NotFound) throw new CnpjNaoEncontradoException();
        GarantirOk(resp);
        using var doc = await LerJson(resp);
        var r = doc.RootElement;

        // Estrutura aninhada: raiz tem razao_social, estabelecimento tem endereço
        var est = r.TryGetProperty("estabelecimento", out var e) ? e : default;

        // Trim removes the leading space when tipo_logradouro is empty, e.g. "" + " " + "Paulista"
        // gives "Paulista".
        var logradouroCompleto = (Texto(est, "tipo_logradouro") + " " + Texto(est, "logradouro")).Trim();
        var municipio = est.ValueKind == JsonValueKind.Object && est.TryGetProperty("cidade", out var cidade) ? Texto(cidade, "nome") : "";
        var uf = est.ValueKind == JsonValueKind.Object && est.TryGetProperty("estado", out var estado) ? Texto(estado, "sigla") : "";

        var ddd1 = Texto(est, "ddd1");
        var tel1 = Texto(est, "telefone1");

        return new DadosCnpj
        {
            RazaoSocial = Texto(r, "razao_social"),
            NomeFantasia = Texto(est, "nome_fantasia"),
            Logradouro = logradouroCompleto,
            Numero = Texto(est, "numero"),
            Complemento = Texto(est, "complemento"),
            Bairro = Texto(est, "bairro"),
            Municipio = municipio,
            Uf = uf,
            Cep = Texto(est, "cep"),
            Telefone = string.IsNullOrWhiteSpace(ddd1) ? tel1 : $"({ddd1}) {tel1}",
            Email = Texto(est, "email"),
            Situacao = Texto(est, "situacao_cadastral"),
        };
    }


    /// <summary>BRAVODEX_CNPJ_URL, quando definida, troca o servidor das três fontes (cada uma mantém seu caminho).</summary>
    private static string Base(string servidor) =>
        Environment.GetEnvironmentVariable("BRAVODEX_CNPJ_URL") is { Length: > 0 } b ? b.TrimEnd('/') : servidor;

    // Helpers para parsing de JSON
    private static void GarantirOk(HttpResponseMessage resp)
    {
        // Checked before the generic status test so a rate limit gets its own message in the
        // collected errors.
        if (resp.StatusCode == (HttpStatusCode)429) // TooManyRequests: o enum do net48 não tem o nome
            throw new InvalidOperationException("limite de consultas atingido (429).");
        if (!resp.IsSuccessStatusCode)
            throw new InvalidOperationException($"HTTP {(int)resp.StatusCode}.");
    }

    private static async Task<JsonDocument> LerJson(HttpResponseMessage resp)
        => JsonDocument.Parse(await resp.Content.ReadAsStringAsync());

    // Lê campo string de JsonElement (null-safe, retorna "" se ausente)
    private static string Texto(JsonElement r, string prop)
        => r.ValueKind == JsonValueKind.Object && r.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? ""
            : "";

    // Lê campo numérico/texto de JsonElement (retorna "" se ausente)
    private static string TextoOuNumero(JsonElement r, string prop)
    {
        if (r.ValueKind != JsonValueKind.Object || !r.TryGetProperty(prop, out var v)) return "";
        return v.ValueKind switch
        {
            JsonValueKind.String => v.GetString() ?? "",
            JsonValueKind.Number => v.ToString(),
            _ => ""
        };
    }
}
