using System.Reflection;
using System.Text.Json;

namespace BravoDex.Core.Servicos;

/// <summary>
/// Dados de uma versão nova publicada no arquivo de versão (versao.json) do site.
/// </summary>
public sealed record VersaoInfo(Version Versao, string VersaoTexto, string Url, string Notas);

public static class AtualizacaoService
{
    /// <summary>Arquivo de versão consultado por padrão.</summary>
    public const string UrlPadrao = "https://updates.example/locacao/versao.json";

    /// <summary>Versão rodando agora (do assembly), sem depender de número escrito na mão.</summary>
    public static Version VersaoAtual => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0);

    /// <summary>Consulta o versao.json. Tenta chaves em português (versao/url/notas) e nos nomes do GitHub Releases
    /// (tag_name/html_url/body). Retorna info se houver versão mais nova; null quando já está na última ou a versão não pôde ser lida.</summary>
    public static async Task<VersaoInfo?> VerificarAsync(string? url = null, CancellationToken ct = default)
    {
        // An empty or whitespace argument falls back to BRAVODEX_ATUALIZACAO_URL when it is set,
        // else to the default file, so callers can pass a blank setting straight through.
        var configurada = Environment.GetEnvironmentVariable("BRAVODEX_ATUALIZACAO_URL");
        url = !string.IsNullOrWhiteSpace(url) ? url : !string.IsNullOrWhiteSpace(configurada) ? configurada : UrlPadrao;
        using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(12) };
        // o GitHub exige User-Agent em qualquer API.
        http.DefaultRequestHeaders.UserAgent.ParseAdd("BravoDex");
        // Network failures, timeouts and invalid JSON propagate as exceptions; only a missing or
        // unparseable version yields null.
        using var doc = JsonDocument.Parse(await http.GetStringAsync(url, ct));
        var r = doc.RootElement;
        // Keys are tried in this order and only string values count, so a numeric "versao" is
        // ignored and the next key is used.
        var texto = Ler(r, "versao") ?? Ler(r, "version") ?? Ler(r, "tag_name");   // "1.4.0" ou tag do release ("v1.4.0")
        var link = Ler(r, "url") ?? Ler(r, "html_url") ?? "";
        var notas = Ler(r, "notas") ?? Ler(r, "body") ?? "";
        if (string.IsNullOrWhiteSpace(texto)) return null;

        // tira o "v" e qualquer sufixo não-numérico da tag (ex.: "v1.4.0-beta" → 1.4.0).
        var numeros = new string(texto.SkipWhile(c => !char.IsDigit(c)).TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
        // A single number such as "7" fails Version.TryParse and returns null; reading stops at the
        // suffix, so "v1.4.0-rc2" becomes "1.4.0" and its digits don't join the last component.
        if (!Version.TryParse(numeros, out var nova)) return null;
        // The comparison uses the assembly version, so a fourth component counts: 1.4.0 is lower
        // than a running 1.4.0.1.
        return nova > VersaoAtual ? new VersaoInfo(nova, texto, link, notas) : null;
    }

    private static string? Ler(JsonElement e, string nome)
        => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(nome, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;
}
