/*
 * Starts an HttpListener on a free loopback port and sets the two BRAVODEX_* variables to it
 * before any test runs. Each test fills _respostas with path-to-(status, JSON) pairs. Any path it
 * leaves out gets 503, so each source the test does not set behaves as unavailable. _pedidos
 * records each requested path in arrival order, so tests can assert which sources were tried and
 * how many. Dispose clears both variables and closes the listener, which also ends the Atender
 * loop.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BravoDex.Core.Servicos;

namespace BravoDex.Tests;

/// <summary>
/// ConsultaCnpj e AtualizacaoService apontados, pelas variáveis BRAVODEX_*, para um servidor do próprio
/// teste em 127.0.0.1 que responde cada caminho com o status e o JSON dados.
/// </summary>
public class ConsultasWebTests : IDisposable
{
    private const string Cnpj = "11222333000181";
    private readonly HttpListener _servidor = new();
    private readonly Dictionary<string, (int Status, string Json)> _respostas = new();
    private readonly List<string> _pedidos = new();
    private readonly string _base;

    public ConsultasWebTests()
    {
        // Binding port 0 makes the OS choose a free port. That listener is stopped at once so the
        // HttpListener can take the same port.
        var livre = new TcpListener(IPAddress.Loopback, 0);
        livre.Start();
        var porta = ((IPEndPoint)livre.LocalEndpoint).Port;
        livre.Stop();
        _base = $"http://127.0.0.1:{porta}";
        _servidor.Prefixes.Add(_base + "/");
        _servidor.Start();
        // The accept loop runs in the background, and the returned task is discarded. It stops
        // only when the listener stops listening or when GetContextAsync throws.
        _ = Task.Run(Atender);
        // The base has no trailing slash. The request paths the tests expect, such as
        // /api/cnpj/v1/{Cnpj}, show that the service appends each source's path to it.
        Environment.SetEnvironmentVariable("BRAVODEX_CNPJ_URL", _base);
        Environment.SetEnvironmentVariable("BRAVODEX_ATUALIZACAO_URL", _base + "/versao.json");
    }

    private async Task Atender()
    {
        while (_servidor.IsListening)
        {
            HttpListenerContext ctx;
            // Once Dispose closes the listener, the pending GetContextAsync throws. Returning here
            // ends the loop instead of leaving a faulted task.
            try { ctx = await _servidor.GetContextAsync(); } catch { return; }
            var caminho = ctx.Request.Url!.AbsolutePath;
            // The lock is needed because this runs on a thread-pool thread while the test thread
            // reads the list.
            lock (_pedidos) _pedidos.Add(caminho);
            // An unset path answers 503 with "{}". A test that sets only one source therefore
            // makes every other source fail as unavailable.
            var (status, json) = _respostas.TryGetValue(caminho, out var r) ? r : (503, "{}");
            var bytes = Encoding.UTF8.GetBytes(json);
            ctx.Response.StatusCode = status;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        // Environment variables are process-wide, so they are reset here rather than left pointing
        // at a closed port.
        Environment.SetEnvironmentVariable("BRAVODEX_CNPJ_URL", null);
        Environment.SetEnvironmentVariable("BRAVODEX_ATUALIZACAO_URL", null);
        _servidor.Close();
    }

    [Fact]
    public async Task BuscarAsync_encontra_na_primeira_fonte()
    {
        _respostas[$"/api/cnpj/v1/{Cnpj}"] = (200, """{"razao_social":"LOCADORA NORTE","nome_fantasia":"NORTE","logradouro":"AV BRASIL","numero":1200,"municipio":"BELEM","uf":"PA","cep":"66000123","ddd_telefone_1":"9132221100"}""");

        // The CNPJ is passed with punctuation, but the only configured path uses the 14 bare
        // digits. The lookup succeeds only because the service strips the punctuation first.
        var d = await ConsultaCnpj.BuscarAsync("11.222.333/0001-81");

        // The source sends numero as the JSON number 1200 and it comes back as the string "1200".
        // ddd_telefone_1 is kept exactly as sent, without formatting.
        Assert.Equal(("LOCADORA NORTE", "NORTE", "AV BRASIL", "1200", "BELEM", "PA", "66000123", "9132221100"),
            (d.RazaoSocial, d.NomeFantasia, d.Logradouro, d.Numero, d.Municipio, d.Uf, d.Cep, d.Telefone));
        // A single request shows that no further source is queried after the first success.
        Assert.Single(_pedidos);
    }

    [Fact]
    public async Task BuscarAsync_passa_para_a_fonte_seguinte_quando_uma_esta_indisponivel()
    {
        // Only the second source is set. BrasilAPI gets 503, and the search moves on to ReceitaWS,
        // whose telephone is already formatted and passes through unchanged.
        _respostas[$"/v1/cnpj/{Cnpj}"] = (200, """{"status":"OK","nome":"CONSTRUTORA SOL","fantasia":"SOL","telefone":"(91) 3222-1100","cep":"66.000-123"}""");

        var d = await ConsultaCnpj.BuscarAsync(Cnpj);

        Assert.Equal(("CONSTRUTORA SOL", "SOL", "(91) 3222-1100"), (d.RazaoSocial, d.NomeFantasia, d.Telefone));
        // The sources are tried in a fixed order, and the search stops after the first success.
        Assert.Equal(new[] { $"/api/cnpj/v1/{Cnpj}", $"/v1/cnpj/{Cnpj}" }, _pedidos);
    }

    [Fact]
    public async Task BuscarAsync_le_o_formato_aninhado_da_terceira_fonte()
    {
        // The first two sources answer 503. Logradouro is then built from tipo_logradouro plus
        // logradouro ("RUA DAS PEDRAS"), and Telefone from ddd1 and telefone1 ("(93) 35234455").
        _respostas[$"/cnpj/{Cnpj}"] = (200, """{"razao_social":"MINERADORA LUA","estabelecimento":{"tipo_logradouro":"RUA","logradouro":"DAS PEDRAS","ddd1":"93","telefone1":"35234455","cidade":{"nome":"SANTAREM"},"estado":{"sigla":"PA"}}}""");

        var d = await ConsultaCnpj.BuscarAsync(Cnpj);

        Assert.Equal(("MINERADORA LUA", "RUA DAS PEDRAS", "SANTAREM", "PA", "(93) 35234455"),
            (d.RazaoSocial, d.Logradouro, d.Municipio, d.Uf, d.Telefone));
        Assert.Equal(3, _pedidos.Count);
    }

    [Fact]
    public async Task BuscarAsync_para_no_primeiro_404_e_recusa_menos_de_14_digitos()
    {
        // A 404 means the CNPJ does not exist. It ends the search with an exception instead of
        // falling through to the next source.
        _respostas[$"/api/cnpj/v1/{Cnpj}"] = (404, """{"message":"não encontrado"}""");

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => ConsultaCnpj.BuscarAsync(Cnpj));
        Assert.Contains("não encontrado", ex.Message);
        Assert.Single(_pedidos);

        // Thirteen digits are refused before any request is sent, so the count stays at the single
        // earlier request.
        await Assert.ThrowsAsync<InvalidOperationException>(() => ConsultaCnpj.BuscarAsync("1122233300018"));
        Assert.Single(_pedidos);
    }

    [Fact]
    public async Task BuscarAsync_com_todas_as_fontes_fora_junta_os_erros()
    {
        // No responses are set, so all three sources answer 503. The exception message joins one
        // "name: HTTP status" entry per source.
        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => ConsultaCnpj.BuscarAsync(Cnpj));

        Assert.Contains("BrasilAPI: HTTP 503", ex.Message);
        Assert.Contains("CNPJ.ws: HTTP 503", ex.Message);
    }

    [Fact]
    public async Task VerificarAsync_le_a_versao_nova_a_mesma_e_a_tag()
    {
        // 999.1.0 is newer than any running version, so the result carries the parsed Version, the
        // url and the notas.
        _respostas["/versao.json"] = (200, """{"versao":"999.1.0","url":"http://127.0.0.1/nova.zip","notas":"Novidades"}""");
        var nova = await AtualizacaoService.VerificarAsync();
        Assert.Equal((new Version(999, 1, 0), "http://127.0.0.1/nova.zip", "Novidades"), (nova!.Versao, nova.Url, nova.Notas));

        // The $$ raw string interpolates with double braces. Answering with exactly VersaoAtual
        // gives null, meaning there is no update.
        _respostas["/versao.json"] = (200, $$"""{"versao":"{{AtualizacaoService.VersaoAtual}}"}""");
        Assert.Null(await AtualizacaoService.VerificarAsync());

        // The second accepted shape uses tag_name, html_url and body. The leading "v" is dropped
        // to parse 999.4.0, while VersaoTexto keeps the tag as written.
        _respostas["/versao.json"] = (200, """{"tag_name":"v999.4.0","html_url":"http://127.0.0.1/release","body":"Notas"}""");
        var tag = await AtualizacaoService.VerificarAsync();
        Assert.Equal(("v999.4.0", new Version(999, 4, 0), "http://127.0.0.1/release"), (tag!.VersaoTexto, tag.Versao, tag.Url));

        // Uma pré-versão da versão que roda não é mais nova que ela.
        var atual = AtualizacaoService.VersaoAtual;
        // For a running version 1.2.3, this sends "v1.2.3-rc1", which has the same three parts
        // plus a suffix.
        _respostas["/versao.json"] = (200, $$"""{"tag_name":"v{{atual.Major}}.{{atual.Minor}}.{{atual.Build}}-rc1"}""");
        Assert.Null(await AtualizacaoService.VerificarAsync());
    }
}
