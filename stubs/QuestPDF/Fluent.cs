// Substitui o QuestPDF: a API fluente (QuestPDF.Fluent) que FaturaPdf e RelatorioPdf chamam,
// montando a árvore de elementos de Motor.cs.
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Motor;

namespace QuestPDF.Infrastructure
{
    public interface ITableCellContainer : IContainer { }
}

namespace QuestPDF.Fluent
{
    public sealed class Document : IDocument
    {
        private readonly Action<DocumentContainer> _compor;
        private Document(Action<DocumentContainer> compor) => _compor = compor;

        public static IDocument Create(Action<DocumentContainer> compor) => new Document(compor);

        internal void Gerar(Stream destino) => Renderizador.Gerar(() =>
        {
            var d = new DocumentContainer();
            _compor(d);
            return d.Paginas;
        }, destino);
    }

    public sealed class DocumentContainer
    {
        internal readonly List<Pagina> Paginas = new();

        public void Page(Action<PageDescriptor> compor)
        {
            var p = new PageDescriptor();
            compor(p);
            Paginas.Add(p.Pagina);
        }
    }

    public sealed class PageDescriptor
    {
        internal readonly Pagina Pagina = new();
        public void Size(PageSize tamanho) => Pagina.Tamanho = tamanho;
        public void Margin(float valor) => Pagina.Margem = valor;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> estilo) => Pagina.Estilo = estilo(new TextStyle());
        public IContainer Header() => Pagina.Cabecalho;
        public IContainer Content() => Pagina.Conteudo;
        public IContainer Footer() => Pagina.Rodape;
    }

    public static class GenerateExtensions
    {
        public static byte[] GeneratePdf(this IDocument documento)
        {
            using var ms = new MemoryStream();
            ((Document)documento).Gerar(ms);
            return ms.ToArray();
        }

        public static void GeneratePdf(this IDocument documento, string caminho)
        {
            using var arquivo = File.Create(caminho);
            ((Document)documento).Gerar(arquivo);
        }
    }

    public static class ElementExtensions
    {
        private static T Por<T>(IContainer c, T e) where T : Elemento => ((Recipiente)c).Por(e);

        public static void Element(this IContainer c, Action<IContainer> compor) => compor(c);

        public static IContainer Padding(this IContainer c, float v) => Por(c, new Espaco { Esq = v, Cima = v, Dir = v, Baixo = v });
        public static IContainer PaddingVertical(this IContainer c, float v) => Por(c, new Espaco { Cima = v, Baixo = v });
        public static IContainer PaddingHorizontal(this IContainer c, float v) => Por(c, new Espaco { Esq = v, Dir = v });
        public static IContainer PaddingTop(this IContainer c, float v) => Por(c, new Espaco { Cima = v });
        public static IContainer PaddingBottom(this IContainer c, float v) => Por(c, new Espaco { Baixo = v });

        public static IContainer Border(this IContainer c, float v) => Por(c, new Borda { Esq = v, Cima = v, Dir = v, Baixo = v });
        public static IContainer BorderTop(this IContainer c, float v) => Por(c, new Borda { Cima = v });
        public static IContainer BorderBottom(this IContainer c, float v) => Por(c, new Borda { Baixo = v });

        /// <summary>Cor da borda que acabou de ser posta.</summary>
        public static IContainer BorderColor(this IContainer c, Color cor)
        {
            if (c is Borda b) b.Cor = cor;
            return c;
        }

        public static IContainer Background(this IContainer c, Color cor) => Por(c, new Fundo { Cor = cor });

        public static IContainer AlignLeft(this IContainer c) => Por(c, new Alinhamento { H = 0 });
        public static IContainer AlignCenter(this IContainer c) => Por(c, new Alinhamento { H = 0.5f });
        public static IContainer AlignRight(this IContainer c) => Por(c, new Alinhamento { H = 1 });
        public static IContainer AlignMiddle(this IContainer c) => Por(c, new Alinhamento { V = 0.5f });

        public static IContainer Height(this IContainer c, float v) => Por(c, new Altura { Min = v, Max = v });
        public static IContainer MinHeight(this IContainer c, float v) => Por(c, new Altura { Min = v });
        public static IContainer MaxHeight(this IContainer c, float v) => Por(c, new Altura { Max = v });
        public static IContainer Extend(this IContainer c) => Por(c, new Expandir());

        public static void Column(this IContainer c, Action<ColumnDescriptor> compor)
        {
            var d = new ColumnDescriptor();
            compor(d);
            Por(c, d.Coluna);
        }

        public static void Row(this IContainer c, Action<RowDescriptor> compor)
        {
            var d = new RowDescriptor();
            compor(d);
            Por(c, d.Linha);
        }

        public static void Table(this IContainer c, Action<TableDescriptor> compor)
        {
            var d = new TableDescriptor();
            compor(d);
            Por(c, d.Tabela);
        }

        public static TextSpanDescriptor Text(this IContainer c, string texto)
        {
            var d = new TextDescriptor();
            Por(c, d.Texto);
            return d.Span(texto);
        }

        public static void Text(this IContainer c, Action<TextDescriptor> compor)
        {
            var d = new TextDescriptor();
            compor(d);
            Por(c, d.Texto);
        }

        public static ImageDescriptor Image(this IContainer c, string caminho)
        {
            Por(c, new Imagem(caminho));
            return new ImageDescriptor();
        }

        public static ITableCellContainer ColumnSpan(this ITableCellContainer c, int colunas)
        {
            ((Celula)c).Span = colunas;
            return c;
        }
    }

    public sealed class ColumnDescriptor
    {
        internal readonly Coluna Coluna = new();

        public IContainer Item()
        {
            var r = new Recipiente();
            Coluna.Itens.Add(r);
            return r;
        }
    }

    public sealed class RowDescriptor
    {
        internal readonly Linha Linha = new();

        public IContainer RelativeItem(float tamanho = 1) => Item(tamanho, false);
        public IContainer ConstantItem(float tamanho) => Item(tamanho, true);

        private IContainer Item(float tamanho, bool constante)
        {
            var r = new Recipiente();
            Linha.Itens.Add((r, tamanho, constante));
            return r;
        }
    }

    public sealed class TableDescriptor
    {
        internal readonly Tabela Tabela = new();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> compor) =>
            compor(new TableColumnsDefinitionDescriptor(Tabela));

        public void Header(Action<TableCellDescriptor> compor) => compor(new TableCellDescriptor(Tabela.Cabecalho));

        public ITableCellContainer Cell() => new TableCellDescriptor(Tabela.Celulas).Cell();
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        private readonly Tabela _tabela;
        internal TableColumnsDefinitionDescriptor(Tabela tabela) => _tabela = tabela;
        public void ConstantColumn(float largura) => _tabela.Colunas.Add((largura, true));
        public void RelativeColumn(float tamanho = 1) => _tabela.Colunas.Add((tamanho, false));
    }

    public sealed class TableCellDescriptor
    {
        private readonly List<Celula> _celulas;
        internal TableCellDescriptor(List<Celula> celulas) => _celulas = celulas;

        public ITableCellContainer Cell()
        {
            var c = new Celula();
            _celulas.Add(c);
            return c;
        }
    }

    public sealed class TextDescriptor
    {
        internal readonly Texto Texto = new();

        public TextSpanDescriptor Span(string texto) => Trecho(_ => texto);
        public TextSpanDescriptor CurrentPageNumber() => Trecho(t => t.Pagina.ToString());
        public TextSpanDescriptor TotalPages() => Trecho(t => t.TotalPaginas.ToString());

        private TextSpanDescriptor Trecho(Func<Tela, string> texto)
        {
            var t = new Trecho { Texto = texto };
            Texto.Trechos.Add(t);
            return new TextSpanDescriptor(t);
        }
    }

    /// <summary>Ajusta o estilo do trecho no lugar; por isso vale chamar Bold() depois, sem usar o retorno.</summary>
    public sealed class TextSpanDescriptor
    {
        private readonly Trecho _trecho;
        internal TextSpanDescriptor(Trecho trecho) => _trecho = trecho;

        public TextSpanDescriptor FontSize(float tamanho) { _trecho.Estilo.Tamanho = tamanho; return this; }
        public TextSpanDescriptor FontColor(Color cor) { _trecho.Estilo.Cor = cor; return this; }
        public TextSpanDescriptor Bold() { _trecho.Estilo.Negrito = true; return this; }
        public TextSpanDescriptor Italic() { _trecho.Estilo.Italico = true; return this; }
    }

    /// <summary>A imagem sempre se ajusta à área, mantendo a proporção.</summary>
    public sealed class ImageDescriptor
    {
        /// <summary>
        /// Empty because Imagem always fits the whole image inside the area, keeping its
        /// proportions; in QuestPDF an image without this call is scaled to the available width
        /// instead.
        /// </summary>
        public void FitArea() { }
    }
}
