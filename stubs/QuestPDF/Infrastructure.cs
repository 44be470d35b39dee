// Substitui o QuestPDF (não servido pelos registros daqui): tipos de QuestPDF.Infrastructure que
// FaturaPdf e RelatorioPdf usam. O layout e a gravação ficam em Motor.cs, com PDFsharp.
namespace QuestPDF
{
    public static class Settings
    {
        /// <summary>Precisa ser definida antes de gerar o primeiro documento.</summary>
        public static QuestPDF.Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }

    /// <summary>Mesmo ajuste de QuestPDF.Settings, alcançável com "using QuestPDF.Infrastructure".</summary>
    public static class Settings
    {
        public static LicenseType? License
        {
            get => QuestPDF.Settings.License;
            set => QuestPDF.Settings.License = value;
        }
    }

    /// <summary>Onde o próximo elemento do layout é colocado.</summary>
    public interface IContainer { }

    public interface IDocument { }

    /// <summary>Cor em hexadecimal "#RRGGBB" (ou "#AARRGGBB"); texto converte direto.</summary>
    public readonly struct Color
    {
        public string Hex { get; }
        private Color(string hex) => Hex = hex;
        public static Color FromHex(string hex) => new(hex);
        public static implicit operator Color(string hex) => new(hex);
        public static implicit operator string(Color c) => c.Hex;
    }

    /// <summary>Estilo de texto; cada ajuste devolve uma cópia. Nulo = herda do estilo padrão da página.</summary>
    public sealed class TextStyle
    {
        internal float? Tamanho;
        internal Color? Cor;
        internal string[]? Familias;
        internal bool? Negrito;
        internal bool? Italico;

        internal static TextStyle Padrao => new() { Tamanho = 12, Cor = "#000000", Familias = new[] { "Lato" }, Negrito = false, Italico = false };

        public TextStyle FontSize(float tamanho) => Copiar(s => s.Tamanho = tamanho);
        public TextStyle FontColor(Color cor) => Copiar(s => s.Cor = cor);
        public TextStyle FontFamily(params string[] familias) => Copiar(s => s.Familias = familias);

        internal TextStyle Copiar(Action<TextStyle> ajuste)
        {
            var c = (TextStyle)MemberwiseClone();
            ajuste(c);
            return c;
        }

        /// <summary>Este estilo por cima de outro: o que aqui é nulo vem da base.</summary>
        internal TextStyle Sobre(TextStyle b) => new()
        {
            Tamanho = Tamanho ?? b.Tamanho,
            Cor = Cor ?? b.Cor,
            Familias = Familias ?? b.Familias,
            Negrito = Negrito ?? b.Negrito,
            Italico = Italico ?? b.Italico,
        };
    }
}

namespace QuestPDF.Helpers
{
    public readonly struct PageSize
    {
        public float Width { get; }
        public float Height { get; }
        public PageSize(float width, float height) { Width = width; Height = height; }
    }

    public static class PageSizes
    {
        /// <summary>210 × 297 mm em pontos.</summary>
        public static readonly PageSize A4 = new(595.4f, 842f);
    }

    public static class Colors
    {
        public const string Black = "#000000";

        public static class Grey
        {
            public const string Darken2 = "#616161";
            public const string Lighten3 = "#EEEEEE";
        }
    }
}
