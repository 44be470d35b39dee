// Substituto local das três consultas públicas de CNPJ (BrasilAPI, ReceitaWS e CNPJ.ws) e do arquivo de
// versão do site, que estas máquinas não alcançam. Responde em 127.0.0.1, cada fonte no seu caminho e no
// seu formato de JSON, a partir de empresas.json (empresas fictícias); serve versao.json desta pasta.
//
//   mono ServicosWeb.exe [--porta 8787] [--indisponivel brasilapi,receitaws,cnpjws]
//
// --indisponivel faz as fontes listadas responderem 503, para experimentar a troca para a fonte seguinte.
using System.Net;
using System.Text;
using System.Text.Json;

namespace ServicosWeb;

internal static class Program
{
    private static readonly string Pasta = AppDomain.CurrentDomain.BaseDirectory;

    private static int Main(string[] args)
    {
        var porta = 8787;
        var indisponiveis = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--porta") porta = int.Parse(args[i + 1]);
            else if (args[i] == "--indisponivel") indisponiveis.UnionWith(args[i + 1].Split(','));
            else { Console.Error.WriteLine("Uso: ServicosWeb.exe [--porta N] [--indisponivel brasilapi,receitaws,cnpjws]"); return 2; }
        }

        var empresas = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(File.ReadAllText(Path.Combine(Pasta, "empresas.json")))!;
        var servidor = new HttpListener();
        servidor.Prefixes.Add($"http://127.0.0.1:{porta}/");
        servidor.Start();
        Console.WriteLine($"ServicosWeb em http://127.0.0.1:{porta}/ (indisponíveis: {(indisponiveis.Count == 0 ? "nenhuma" : string.Join(", ", indisponiveis))})");

        while (true)
        {
            var ctx = servidor.GetContext();
            var (status, corpo) = Responder(ctx.Request.Url!.AbsolutePath, empresas, indisponiveis);
            Console.WriteLine($"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} -> {status}");
            var bytes = Encoding.UTF8.GetBytes(corpo);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    private static (int, string) Responder(string caminho, List<Dictionary<string, string>> empresas, HashSet<string> indisponiveis)
    {
        if (caminho == "/versao.json") return (200, File.ReadAllText(Path.Combine(Pasta, "versao.json")));

        var fontes = new (string Nome, string Prefixo, Func<Dictionary<string, string>?, string, (int, object)> Formato)[]
        {
            ("brasilapi", "/api/cnpj/v1/", BrasilApi),
            ("receitaws", "/v1/cnpj/", ReceitaWs),
            ("cnpjws", "/cnpj/", CnpjWs),
        };
        foreach (var (nome, prefixo, formato) in fontes)
        {
            if (!caminho.StartsWith(prefixo, StringComparison.Ordinal)) continue;
            if (indisponiveis.Contains(nome)) return (503, Json(new { erro = "serviço indisponível" }));
            var cnpj = new string(caminho.Substring(prefixo.Length).Where(char.IsDigit).ToArray());
            var (status, corpo) = formato(empresas.FirstOrDefault(e => e["cnpj"] == cnpj), cnpj);
            return (status, Json(corpo));
        }
        return (404, Json(new { erro = "caminho desconhecido" }));
    }

    private static string Json(object o) => JsonSerializer.Serialize(o);

    /// <summary>Formato plano; 404 quando o CNPJ não consta.</summary>
    private static (int, object) BrasilApi(Dictionary<string, string>? e, string cnpj) => e is null
        ? (404, new { message = $"CNPJ {cnpj} não encontrado.", type = "not_found" })
        : (200, new
        {
            cnpj, razao_social = e["razao_social"], nome_fantasia = e["nome_fantasia"],
            logradouro = $"{e["tipo_logradouro"]} {e["logradouro"]}", numero = e["numero"], complemento = e["complemento"],
            bairro = e["bairro"], municipio = e["municipio"], uf = e["uf"], cep = e["cep"],
            ddd_telefone_1 = e["ddd"] + e["telefone"], email = e["email"], descricao_situacao_cadastral = e["situacao"],
        });

    /// <summary>Formato plano com "status"; o CNPJ que não consta vem com status ERROR e HTTP 200.</summary>
    private static (int, object) ReceitaWs(Dictionary<string, string>? e, string cnpj) => e is null
        ? (200, new { status = "ERROR", message = "CNPJ não encontrado na base" })
        : (200, new
        {
            status = "OK", cnpj = Formatar(cnpj), nome = e["razao_social"], fantasia = e["nome_fantasia"],
            logradouro = $"{e["tipo_logradouro"]} {e["logradouro"]}", numero = e["numero"], complemento = e["complemento"],
            bairro = e["bairro"], municipio = e["municipio"], uf = e["uf"], cep = $"{e["cep"].Substring(0, 2)}.{e["cep"].Substring(2, 3)}-{e["cep"].Substring(5)}",
            telefone = $"({e["ddd"]}) {e["telefone"]}", email = e["email"], situacao = e["situacao"],
        });

    /// <summary>Endereço aninhado em "estabelecimento", com cidade e estado como objetos; 404 quando não consta.</summary>
    private static (int, object) CnpjWs(Dictionary<string, string>? e, string cnpj) => e is null
        ? (404, new { status = 404, titulo = "Não Encontrado", detalhes = $"O CNPJ {cnpj} não foi encontrado." })
        : (200, new
        {
            razao_social = e["razao_social"],
            estabelecimento = new
            {
                cnpj, nome_fantasia = e["nome_fantasia"], tipo_logradouro = e["tipo_logradouro"], logradouro = e["logradouro"],
                numero = e["numero"], complemento = e["complemento"], bairro = e["bairro"], cep = e["cep"],
                ddd1 = e["ddd"], telefone1 = e["telefone"], email = e["email"], situacao_cadastral = e["situacao"],
                cidade = new { nome = e["municipio"] }, estado = new { sigla = e["uf"] },
            },
        });

    private static string Formatar(string c) =>
        $"{c.Substring(0, 2)}.{c.Substring(2, 3)}.{c.Substring(5, 3)}/{c.Substring(8, 4)}-{c.Substring(12)}";
}
