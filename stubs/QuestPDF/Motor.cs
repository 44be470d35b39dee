// Substitui o QuestPDF: motor de layout próprio. Cada elemento se mede num espaço (largura, altura)
// e se desenha nele; Column e Table continuam na página seguinte o que não coube. Grava com PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace QuestPDF.Motor;

internal enum Encaixe { Cabe, Parcial, NaoCabe }

internal readonly record struct Medida(float Largura, float Altura, Encaixe Encaixe = Encaixe.Cabe)
{
    public const float Folga = 0.01f;
    /// <summary>O que foi medido como inteiro, mas passou da altura disponível, não cabe.</summary>
    public Medida Limitada(float h) => Encaixe == Encaixe.Cabe && Altura > h + Folga ? this with { Encaixe = Encaixe.NaoCabe } : this;
}

/// <summary>Estado da passada atual: página, total de páginas e estilo padrão. G nulo = só contando páginas.</summary>
internal sealed class Tela
{
    [ThreadStatic] public static Tela? Atual;
    public XGraphics? G;
    public int Pagina, TotalPaginas;
    public TextStyle Estilo = TextStyle.Padrao;

    private static XGraphics? _medidor;
    public static XGraphics Medidor => _medidor ??=
        XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);

    public static XColor Cor(Color c)
    {
        var h = c.Hex.TrimStart('#');
        var v = Convert.ToUInt32(h, 16);
        return h.Length == 8
            ? XColor.FromArgb((int)(v >> 24), (int)(v >> 16 & 255), (int)(v >> 8 & 255), (int)(v & 255))
            : XColor.FromArgb((int)(v >> 16 & 255), (int)(v >> 8 & 255), (int)(v & 255));
    }
}

internal abstract class Elemento
{
    public abstract Medida Medir(float w, float h);
    public abstract void Desenhar(float x, float y, float w, float h);
    /// <summary>Ainda tem conteúdo para a próxima página.</summary>
    public virtual bool Pendente => false;
    /// <summary>Volta ao começo (cabeçalho e rodapé se repetem a cada página).</summary>
    public virtual void Reiniciar() { }
}

/// <summary>Lugar de um elemento filho; vazio mede 0 × 0. Base dos envoltórios (espaço, borda, fundo…).</summary>
internal class Recipiente : Elemento, IContainer
{
    public Elemento? Filho;
    public T Por<T>(T e) where T : Elemento { Filho = e; return e; }
    public override Medida Medir(float w, float h) => Filho?.Medir(w, h) ?? new Medida(0, 0);
    public override void Desenhar(float x, float y, float w, float h) => Filho?.Desenhar(x, y, w, h);
    public override bool Pendente => Filho?.Pendente ?? false;
    public override void Reiniciar() => Filho?.Reiniciar();
}

internal sealed class Espaco : Recipiente
{
    public float Esq, Cima, Dir, Baixo;
    public override Medida Medir(float w, float h)
    {
        var m = base.Medir(Math.Max(0, w - Esq - Dir), Math.Max(0, h - Cima - Baixo));
        return (m with { Largura = m.Largura + Esq + Dir, Altura = m.Altura + Cima + Baixo }).Limitada(h);
    }
    public override void Desenhar(float x, float y, float w, float h) =>
        base.Desenhar(x + Esq, y + Cima, Math.Max(0, w - Esq - Dir), Math.Max(0, h - Cima - Baixo));
}

internal sealed class Borda : Recipiente
{
    public float Esq, Cima, Dir, Baixo;
    public Color Cor = Colors.Black;
    public override void Desenhar(float x, float y, float w, float h)
    {
        base.Desenhar(x, y, w, h);
        if (Tela.Atual?.G is not { } g) return;
        var cor = Tela.Cor(Cor);
        if (Cima > 0) g.DrawLine(new XPen(cor, Cima), x, y, x + w, y);
        if (Baixo > 0) g.DrawLine(new XPen(cor, Baixo), x, y + h, x + w, y + h);
        if (Esq > 0) g.DrawLine(new XPen(cor, Esq), x, y, x, y + h);
        if (Dir > 0) g.DrawLine(new XPen(cor, Dir), x + w, y, x + w, y + h);
    }
}

internal sealed class Fundo : Recipiente
{
    public Color Cor;
    public override void Desenhar(float x, float y, float w, float h)
    {
        Tela.Atual?.G?.DrawRectangle(new XSolidBrush(Tela.Cor(Cor)), x, y, w, h);
        base.Desenhar(x, y, w, h);
    }
}

/// <summary>Posiciona o filho no tamanho medido: H/V 0 = esquerda/topo, 0,5 = centro, 1 = direita/base.</summary>
internal sealed class Alinhamento : Recipiente
{
    public float? H, V;
    public override void Desenhar(float x, float y, float w, float h)
    {
        var m = base.Medir(w, h);
        var cw = H is null ? w : Math.Min(m.Largura, w);
        var ch = V is null ? h : Math.Min(m.Altura, h);
        base.Desenhar(x + (w - cw) * (H ?? 0), y + (h - ch) * (V ?? 0), cw, ch);
    }
}

/// <summary>Altura mínima e/ou máxima (as duas iguais = altura fixa).</summary>
internal sealed class Altura : Recipiente
{
    public float? Min, Max;
    public override Medida Medir(float w, float h)
    {
        var m = base.Medir(w, Max is { } mx ? Math.Min(h, mx) : h);
        var a = Math.Max(m.Altura, Min ?? 0);
        if (Max is { } max) a = Math.Min(a, max);
        var encaixe = a > h + Medida.Folga ? Encaixe.NaoCabe : m.Encaixe == Encaixe.Parcial ? Encaixe.Parcial : Encaixe.Cabe;
        return new Medida(m.Largura, a, encaixe);
    }
}

/// <summary>Ocupa toda a largura e toda a altura que restam.</summary>
internal sealed class Expandir : Recipiente
{
    public override Medida Medir(float w, float h)
    {
        var m = base.Medir(w, h);
        return m.Encaixe == Encaixe.Cabe ? new Medida(w, Math.Max(h, m.Altura)) : m with { Largura = w };
    }
}

/// <summary>Larguras de colunas/itens: as constantes primeiro; o resto dividido entre as relativas.</summary>
internal static class Larguras
{
    public static float[] Dividir(IReadOnlyList<(float Valor, bool Constante)> defs, float w)
    {
        var fixas = defs.Where(d => d.Constante).Sum(d => d.Valor);
        var relativas = defs.Where(d => !d.Constante).Sum(d => d.Valor);
        var resto = Math.Max(0, w - fixas);
        return defs.Select(d => d.Constante ? d.Valor : relativas > 0 ? resto * d.Valor / relativas : 0).ToArray();
    }
}

internal sealed class Coluna : Elemento
{
    public readonly List<Recipiente> Itens = new();
    private int _inicio;

    public override Medida Medir(float w, float h)
    {
        float alt = 0, larg = 0;
        for (var i = _inicio; i < Itens.Count; i++)
        {
            var m = Itens[i].Medir(w, h - alt);
            if (m.Encaixe == Encaixe.NaoCabe)
                return i == _inicio ? new Medida(m.Largura, m.Altura, Encaixe.NaoCabe) : new Medida(larg, alt, Encaixe.Parcial);
            larg = Math.Max(larg, m.Largura);
            alt += m.Altura;
            if (m.Encaixe == Encaixe.Parcial) return new Medida(larg, alt, Encaixe.Parcial);
        }
        return new Medida(larg, alt);
    }

    public override void Desenhar(float x, float y, float w, float h)
    {
        float usado = 0;
        var algum = false;
        while (_inicio < Itens.Count)
        {
            var item = Itens[_inicio];
            var m = item.Medir(w, h - usado);
            // O primeiro item da página é desenhado mesmo sem caber, para a paginação avançar.
            if (m.Encaixe == Encaixe.NaoCabe && algum) break;
            item.Desenhar(x, y + usado, w, m.Encaixe == Encaixe.Cabe ? m.Altura : h - usado);
            usado += m.Altura;
            algum = true;
            if (item.Pendente) break;
            _inicio++;
            if (m.Encaixe != Encaixe.Cabe) break;
        }
    }

    public override bool Pendente => _inicio < Itens.Count;
    public override void Reiniciar() { _inicio = 0; Itens.ForEach(i => i.Reiniciar()); }
}

/// <summary>Itens lado a lado, todos com a altura do mais alto. A linha não se divide entre páginas.</summary>
internal sealed class Linha : Elemento
{
    public readonly List<(Recipiente Item, float Valor, bool Constante)> Itens = new();

    private float[] Larguras(float w) => Motor.Larguras.Dividir(Itens.Select(i => (i.Valor, i.Constante)).ToList(), w);

    public override Medida Medir(float w, float h)
    {
        var ls = Larguras(w);
        var medidas = Itens.Select((i, n) => i.Item.Medir(ls[n], h)).ToList();
        var alt = medidas.Count == 0 ? 0 : medidas.Max(m => m.Altura);
        var cabe = medidas.All(m => m.Encaixe == Encaixe.Cabe) && alt <= h + Medida.Folga;
        var larg = Itens.Any(i => !i.Constante) ? w : ls.Sum();
        return new Medida(larg, alt, cabe ? Encaixe.Cabe : Encaixe.NaoCabe);
    }

    public override void Desenhar(float x, float y, float w, float h)
    {
        var ls = Larguras(w);
        for (var n = 0; n < Itens.Count; n++)
        {
            Itens[n].Item.Desenhar(x, y, ls[n], h);
            x += ls[n];
        }
    }

    public override void Reiniciar() => Itens.ForEach(i => i.Item.Reiniciar());
}

internal sealed class Trecho
{
    public Func<Tela, string> Texto = _ => "";
    public TextStyle Estilo = new();
}

/// <summary>Texto de um ou mais trechos, quebrado em linhas na largura disponível; não se divide entre páginas.</summary>
internal sealed class Texto : Elemento
{
    /// <summary>
    /// A text block here is measured and drawn whole, so a block taller than the space left does
    /// not fit at all; QuestPDF instead carries the remaining lines of a long text over to the next
    /// page.
    /// </summary>
    public readonly List<Trecho> Trechos = new();

    private readonly record struct Peca(string Txt, XFont Fonte, XColor Cor, float Largura);
    private sealed class LinhaTexto { public readonly List<Peca> Pecas = new(); public float Altura; }

    private static readonly Dictionary<(string, float, bool, bool), XFont> Fontes = new();

    private static XFont Fonte(TextStyle s)
    {
        var chave = (s.Familias![0], s.Tamanho!.Value, s.Negrito == true, s.Italico == true);
        if (!Fontes.TryGetValue(chave, out var f))
        {
            FontesDejaVu.Registrar();
            var estilo = (chave.Item3 ? XFontStyleEx.Bold : 0) | (chave.Item4 ? XFontStyleEx.Italic : 0);
            Fontes[chave] = f = new XFont(chave.Item1, chave.Item2, estilo);
        }
        return f;
    }

    private static float Largura(string s, XFont f) => s.Length == 0 ? 0 : (float)Tela.Medidor.MeasureString(s, f).Width;

    private List<LinhaTexto> Quebrar(float w)
    {
        var tela = Tela.Atual!;
        var linhas = new List<LinhaTexto> { new() };
        float x = 0, alturaPadrao = 0;
        foreach (var t in Trechos)
        {
            var estilo = t.Estilo.Sobre(tela.Estilo);
            var fonte = Fonte(estilo);
            var cor = Tela.Cor(estilo.Cor!.Value);
            alturaPadrao = (float)fonte.GetHeight();
            var paragrafos = t.Texto(tela).Replace("\r", "").Split('\n');
            for (var p = 0; p < paragrafos.Length; p++)
            {
                if (p > 0) { linhas[^1].Altura = Math.Max(linhas[^1].Altura, alturaPadrao); linhas.Add(new LinhaTexto()); x = 0; }
                // Palavras com o espaço que as segue; a quebra acontece antes da palavra que passaria da largura.
                foreach (System.Text.RegularExpressions.Match palavra in System.Text.RegularExpressions.Regex.Matches(paragrafos[p], @"\S+\s*|\s+"))
                {
                    var lp = Largura(palavra.Value.TrimEnd(), fonte);
                    if (x > 0 && x + lp > w + Medida.Folga) { linhas.Add(new LinhaTexto()); x = 0; }
                    var peca = new Peca(palavra.Value, fonte, cor, Largura(palavra.Value, fonte));
                    linhas[^1].Pecas.Add(peca);
                    linhas[^1].Altura = Math.Max(linhas[^1].Altura, alturaPadrao);
                    x += peca.Largura;
                }
            }
        }
        foreach (var l in linhas) if (l.Altura == 0) l.Altura = alturaPadrao;
        return linhas;
    }

    private static float LarguraLinha(LinhaTexto l) =>
        l.Pecas.Sum(p => p.Largura) - (l.Pecas.Count == 0 ? 0 : l.Pecas[^1].Largura - Largura(l.Pecas[^1].Txt.TrimEnd(), l.Pecas[^1].Fonte));

    public override Medida Medir(float w, float h)
    {
        var linhas = Quebrar(w);
        return new Medida(linhas.Max(LarguraLinha), linhas.Sum(l => l.Altura)).Limitada(h);
    }

    public override void Desenhar(float x, float y, float w, float h)
    {
        if (Tela.Atual?.G is not { } g) return;
        foreach (var l in Quebrar(w))
        {
            var cx = x;
            foreach (var p in l.Pecas)
            {
                g.DrawString(p.Txt, p.Fonte, new XSolidBrush(p.Cor), cx, y, XStringFormats.TopLeft);
                cx += p.Largura;
            }
            y += l.Altura;
        }
    }
}

/// <summary>Imagem ajustada à área, mantendo a proporção.</summary>
internal sealed class Imagem : Elemento
{
    private readonly XImage _img;
    public Imagem(string caminho) => _img = XImage.FromFile(caminho);

    private (float W, float H) Ajustar(float w, float h)
    {
        var proporcao = (float)_img.PixelWidth / Math.Max(1, _img.PixelHeight);
        return w / proporcao <= h ? (w, w / proporcao) : (h * proporcao, h);
    }

    public override Medida Medir(float w, float h) { var (lw, lh) = Ajustar(w, h); return new Medida(lw, lh); }

    public override void Desenhar(float x, float y, float w, float h)
    {
        var (lw, lh) = Ajustar(w, h);
        Tela.Atual?.G?.DrawImage(_img, x, y, lw, lh);
    }
}

internal sealed class Celula : Recipiente, ITableCellContainer
{
    public int Span = 1, Coluna;
}

/// <summary>Tabela: células em sequência, linha a linha; o cabeçalho se repete em cada página.</summary>
internal sealed class Tabela : Elemento
{
    public readonly List<(float Valor, bool Constante)> Colunas = new();
    public readonly List<Celula> Cabecalho = new(), Celulas = new();
    private List<List<Celula>>? _linhas, _linhasCab;
    private int _linha;

    private List<List<Celula>> Agrupar(List<Celula> celulas)
    {
        var linhas = new List<List<Celula>>();
        var pos = Colunas.Count;
        foreach (var c in celulas)
        {
            if (pos + c.Span > Colunas.Count) { linhas.Add(new List<Celula>()); pos = 0; }
            c.Coluna = pos;
            pos += c.Span;
            linhas[^1].Add(c);
        }
        return linhas;
    }

    private List<List<Celula>> Linhas => _linhas ??= Agrupar(Celulas);
    private List<List<Celula>> LinhasCab => _linhasCab ??= Agrupar(Cabecalho);

    private static float LarguraCelula(Celula c, float[] ls) => ls.Skip(c.Coluna).Take(c.Span).Sum();

    private static float AlturaLinha(List<Celula> linha, float[] ls, float h, out bool cabe)
    {
        var medidas = linha.Select(c => c.Medir(LarguraCelula(c, ls), h)).ToList();
        var alt = medidas.Max(m => m.Altura);
        cabe = medidas.All(m => m.Encaixe == Encaixe.Cabe) && alt <= h + Medida.Folga;
        return alt;
    }

    private float AlturaCabecalho(float[] ls, float h, out bool cabe)
    {
        cabe = true;
        float alt = 0;
        foreach (var l in LinhasCab) { alt += AlturaLinha(l, ls, h - alt, out var c); cabe &= c; }
        return alt;
    }

    public override Medida Medir(float w, float h)
    {
        var ls = Larguras.Dividir(Colunas, w);
        var alt = AlturaCabecalho(ls, h, out var cabe);
        if (!cabe) return new Medida(w, alt, Encaixe.NaoCabe);
        for (var r = _linha; r < Linhas.Count; r++)
        {
            var a = AlturaLinha(Linhas[r], ls, h - alt, out cabe);
            if (!cabe) return r == _linha ? new Medida(w, alt + a, Encaixe.NaoCabe) : new Medida(w, alt, Encaixe.Parcial);
            alt += a;
        }
        return new Medida(w, alt);
    }

    private static float DesenharLinha(List<Celula> linha, float[] ls, float x, float y, float a)
    {
        foreach (var c in linha)
            c.Desenhar(x + ls.Take(c.Coluna).Sum(), y, LarguraCelula(c, ls), a);
        return a;
    }

    public override void Desenhar(float x, float y, float w, float h)
    {
        var ls = Larguras.Dividir(Colunas, w);
        float usado = 0;
        foreach (var l in LinhasCab)
        {
            l.ForEach(c => c.Reiniciar());
            usado += DesenharLinha(l, ls, x, y + usado, AlturaLinha(l, ls, h - usado, out _));
        }
        var algum = false;
        while (_linha < Linhas.Count)
        {
            var a = AlturaLinha(Linhas[_linha], ls, h - usado, out var cabe);
            // A primeira linha da página é desenhada mesmo sem caber, para a paginação avançar.
            if (!cabe && algum) break;
            usado += DesenharLinha(Linhas[_linha], ls, x, y + usado, a);
            _linha++;
            algum = true;
        }
    }

    public override bool Pendente => _linha < Linhas.Count;
    public override void Reiniciar() { _linha = 0; Celulas.ForEach(c => c.Reiniciar()); }
}

/// <summary>Uma seção de páginas: tamanho, margem, estilo padrão, cabeçalho, conteúdo e rodapé.</summary>
internal sealed class Pagina
{
    public PageSize Tamanho = PageSizes.A4;
    public float Margem;
    public TextStyle Estilo = TextStyle.Padrao;
    public readonly Recipiente Cabecalho = new(), Conteudo = new(), Rodape = new();
}

internal static class Renderizador
{
    /// <summary>Duas passadas: a primeira só conta as páginas (para "Página X / Y"), a segunda desenha.</summary>
    public static void Gerar(Func<List<Pagina>> compor, Stream destino)
    {
        if (QuestPDF.Settings.License is null)
            throw new InvalidOperationException("Defina QuestPDF.Settings.License antes de gerar o documento.");
        var total = Passada(compor(), null, 0);
        using var pdf = new PdfDocument();
        Passada(compor(), pdf, total);
        pdf.Save(destino, false);
    }

    private static int Passada(List<Pagina> secoes, PdfDocument? pdf, int total)
    {
        var n = 0;
        foreach (var s in secoes)
        {
            var tela = Tela.Atual = new Tela { Estilo = s.Estilo.Sobre(TextStyle.Padrao), TotalPaginas = total };
            float m = s.Margem, w = s.Tamanho.Width - 2 * m, h = s.Tamanho.Height - 2 * m;
            // Content that never fits is still forced onto each page by Coluna and Tabela, and a
            // section stops repeating once the page count reaches 10,000; QuestPDF instead throws
            // a layout exception when an element cannot fit on any page.
            do
            {
                tela.Pagina = ++n;
                XGraphics? g = null;
                if (pdf is not null)
                {
                    var pg = pdf.AddPage();
                    pg.Width = XUnit.FromPoint(s.Tamanho.Width);
                    pg.Height = XUnit.FromPoint(s.Tamanho.Height);
                    g = XGraphics.FromPdfPage(pg);
                }
                tela.G = g;
                s.Cabecalho.Reiniciar();
                var hc = s.Cabecalho.Medir(w, h).Altura;
                s.Cabecalho.Desenhar(m, m, w, hc);
                s.Rodape.Reiniciar();
                var hr = s.Rodape.Medir(w, h - hc).Altura;
                s.Rodape.Desenhar(m, m + h - hr, w, hr);
                var hd = Math.Max(0, h - hc - hr);
                var mc = s.Conteudo.Medir(w, hd);
                s.Conteudo.Desenhar(m, m + hc, w, mc.Encaixe == Encaixe.Cabe ? mc.Altura : hd);
                g?.Dispose();
            } while (s.Conteudo.Pendente && n < 10_000);
        }
        return n;
    }
}

/// <summary>PDFsharp precisa de quem entregue as fontes fora do Windows: toda família pedida vira DejaVu Sans.</summary>
internal sealed class FontesDejaVu : IFontResolver
{
    /// <summary>
    /// Every family asked for, Lato included, is drawn with DejaVu Sans from this folder: bold
    /// picks the Bold file and italic is only slanted. QuestPDF itself draws the requested family
    /// and bundles Lato. A missing file makes File.ReadAllBytes in GetFont throw.
    /// </summary>
    private const string Pasta = "/usr/share/fonts/truetype/dejavu";

    public static void Registrar()
    {
        if (GlobalFontSettings.FontResolver is null) GlobalFontSettings.FontResolver = new FontesDejaVu();
    }

    // Itálico é simulado: o pacote fonts-dejavu-core não traz a face oblíqua.
    public FontResolverInfo ResolveTypeface(string familia, bool negrito, bool italico) =>
        new(negrito ? "DejaVuSans-Bold" : "DejaVuSans", false, italico);

    public byte[] GetFont(string face) => File.ReadAllBytes(Path.Combine(Pasta, face + ".ttf"));
}
