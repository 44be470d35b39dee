/*
 * Builds a help window that lists fixed topics on the left and shows the selected topic as
 * formatted text on the right. The constructor loads all topic data once from Conteudo into
 * _dados, adds the titles to the list box, and hooks selection changes to Mostrar, which redraws
 * the reading pane. Each topic is a title plus an array of (kind, text) pairs, and the kind
 * character chooses heading, bullet or paragraph styling. A footer under the topic list holds
 * clickable support links that are passed to SuporteForm.Abrir.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BravoDex.App.Ui;

namespace BravoDex.App
{
    /// <summary>Central de Ajuda: explica, em linguagem simples, como usar o sistema.</summary>
    public sealed class AjudaForm : Form
    {
        /// <summary>
        /// Holds one entry per topic, in the same order as _dados, so the selected index can be
        /// used directly as an index into _dados.
        /// </summary>
        private readonly ListBox _topicos = new() { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, Font = new Font("Segoe UI", 10.0f), ItemHeight = 30, BackColor = Color.White };
        /// <summary>
        /// Read-only reading pane; Mostrar styles each run by setting SelectionFont and
        /// SelectionColor just before appending its text.
        /// </summary>
        private readonly RichTextBox _conteudo = new() { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, ReadOnly = true, Font = new Font("Segoe UI", 10.5f), BackColor = Color.White, HideSelection = true };
        /// <summary>
        /// Each entry is (title, items), where an item's char is 'h' for a heading, 'b' for a
        /// bullet and anything else for a paragraph; it is filled once and never changed, which
        /// keeps list indexes aligned.
        /// </summary>
        private readonly List<(string, (char, string)[])> _dados;

        public AjudaForm()
        {
            // Loaded first because the title loop below iterates it.
            _dados = Conteudo();

            Text = "Central de Ajuda — Vértice Locação";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(1020, 650);
            MinimumSize = new Size(820, 540);
            BackColor = UiTheme.Fundo;
            Font = UiTheme.Base;
            Icon = Recursos.IconeJanela();
            Controls.Add(ConstruirCorpo());

            // Only titles go into the list box; the item arrays stay in _dados and are read by
            // index in Mostrar.
            foreach ((string t, _) in _dados) _topicos.Items.Add(t);
            // The handler is attached before the index is set, so setting it to 0 raises
            // SelectedIndexChanged and renders the first topic; in the opposite order the pane
            // would start empty.
            _topicos.SelectedIndexChanged += (s, e) => Mostrar(_topicos.SelectedIndex);
            // Index 0 exists because Conteudo always returns thirteen topics; with an empty list
            // this assignment would throw.
            _topicos.SelectedIndex = 0;
        }

        /// <summary>Layout refinado: tópicos à esquerda, conteúdo de leitura à direita e bloco de contato do fornecedor no rodapé.</summary>
        private Control ConstruirCorpo()
        {
            // Two-by-two grid: row 0 holds the header, and row 1 holds the topic panel in column 0
            // and the reading panel in column 1.
            var tabela = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2, Padding = new Padding(16) };
            // The topic column has a fixed 310 pixels, the content column takes the remaining
            // width, and the header row is 44 pixels tall.
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 310));
            tabela.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tabela.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));
            tabela.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            tabela.Controls.Add(new Label { Text = "Central de Ajuda", Font = UiTheme.TituloFonte, ForeColor = UiTheme.Texto, AutoSize = true }, 0, 0);
            // Fetches the label just placed at cell (0,0) so the header can span both columns; the
            // null-forgiving operator is used because that cell was filled on the line above.
            tabela.SetColumnSpan(tabela.GetControlFromPosition(0, 0)!, 2);

            var painelTopicos = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(6), Margin = new Padding(0, 0, 12, 0) };
            painelTopicos.Controls.Add(_topicos);
            // The footer is added after the Fill list box, so WinForms docking lays it out first
            // and it claims the bottom strip; in reverse order the list would fill the area under
            // the footer.
            painelTopicos.Controls.Add(ConstruirContatoFooter());
            // Draws a one-pixel border; width and height minus 1 keep the right and bottom edges
            // inside the client area, and the pen is disposed after each paint.
            painelTopicos.Paint += (s, e) => { using var p = new Pen(UiTheme.Borda); e.Graphics.DrawRectangle(p, 0, 0, painelTopicos.Width - 1, painelTopicos.Height - 1); };
            tabela.Controls.Add(painelTopicos, 0, 1);

            var painelConteudo = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Padding = new Padding(18) };
            painelConteudo.Controls.Add(_conteudo);
            painelConteudo.Paint += (s, e) => { using var p = new Pen(UiTheme.Borda); e.Graphics.DrawRectangle(p, 0, 0, painelConteudo.Width - 1, painelConteudo.Height - 1); };
            tabela.Controls.Add(painelConteudo, 1, 1);

            return tabela;
        }

        /// <summary>Rodapé do painel de tópicos com os canais de suporte do fornecedor (links clicáveis).</summary>
        private Control ConstruirContatoFooter()
        {
            // A height of 104 fits the title at y 8 and the three links at y 32, 54 and 76, which
            // are 22 pixels apart; another link would need a larger height.
            var footer = new Panel { Dock = DockStyle.Bottom, Height = 104, Padding = new Padding(8, 8, 8, 6) };
            // Top separator line, inset 6 pixels from each side.
            footer.Paint += (s, e) => { using var p = new Pen(UiTheme.Borda); e.Graphics.DrawLine(p, 6, 0, footer.Width - 6, 0); };
            footer.Controls.Add(new Label { Text = "Suporte", Font = UiTheme.Negrito, ForeColor = UiTheme.Texto, AutoSize = true, Location = new Point(6, 8) });
            footer.Controls.Add(LinkContato("💬  (00) 90000-0000", "https://wa.me/5500900000000", UiTheme.Verde, 32));
            footer.Controls.Add(LinkContato("✉️  contato@vertice-sistemas.example", "mailto:contato@vertice-sistemas.example", UiTheme.Primaria, 54));
            footer.Controls.Add(LinkContato("🌐  vertice-sistemas.example", "https://vertice-sistemas.example", UiTheme.Primaria, 76));
            return footer;
        }

        /// <summary>
        /// Creates one auto-sized link at x 6 and the given y; the click handler captures url, so
        /// each link opens its own target through SuporteForm.Abrir, and using the same active
        /// colour keeps its colour unchanged while clicked.
        /// </summary>
        private static LinkLabel LinkContato(string texto, string url, Color cor, int y)
        {
            var lk = new LinkLabel { Text = texto, AutoSize = true, Font = new Font("Segoe UI", 9.0f), LinkColor = cor, ActiveLinkColor = cor, Location = new Point(6, y) };
            lk.LinkClicked += (s, e) => SuporteForm.Abrir(url);
            return lk;
        }

        /// <summary>
        /// Rebuilds the whole pane for topic i on every selection change.
        /// </summary>
        private void Mostrar(int i)
        {
            // Skips -1, which the list box reports when nothing is selected, and any index beyond
            // _dados.
            if (i < 0 || i >= _dados.Count) return;
            (string titulo, (char tipo, string texto)[] itens) = _dados[i];
            // After Clear the caret sits at the end, so each font and colour set before AppendText
            // applies to the text appended next.
            _conteudo.Clear();
            _conteudo.SelectionFont = new Font("Segoe UI Semibold", 16, FontStyle.Bold);
            _conteudo.SelectionColor = UiTheme.Texto;
            // The title is followed by a blank line before the first item.
            _conteudo.AppendText(titulo + "\n\n");

            foreach ((char tipo, string texto) in itens)
            {
                // A heading ends with a single newline, so its text sits directly above the item
                // that follows.
                if (tipo == 'h')
                {
                    _conteudo.SelectionFont = new Font("Segoe UI Semibold", 11.5f, FontStyle.Bold);
                    _conteudo.SelectionColor = UiTheme.Primaria;
                    _conteudo.AppendText(texto + "\n");
                }
                else if (tipo == 'b')
                {
                    // A bullet is indented with a dot prefix and ends with a single newline, so
                    // consecutive bullets stack without gaps.
                    _conteudo.SelectionFont = new Font("Segoe UI", 10.5f);
                    _conteudo.SelectionColor = UiTheme.Texto;
                    _conteudo.AppendText("   •  " + texto + "\n");
                }
                else
                {
                    // Every kind other than 'h' and 'b', including 'p', renders as a paragraph
                    // followed by a blank line.
                    _conteudo.SelectionFont = new Font("Segoe UI", 10.5f);
                    _conteudo.SelectionColor = UiTheme.Texto;
                    _conteudo.AppendText(texto + "\n\n");
                }
            }
            // Returns the caret to the start and scrolls there, so the new topic opens at its top.
            _conteudo.SelectionStart = 0;
            _conteudo.ScrollToCaret();
        }

        /// <summary>
        /// Builds a new list on each call; the order of the Add calls is the order shown in the
        /// list box, and topic texts that mention other topics only quote their titles as plain
        /// text.
        /// </summary>
        private static List<(string, (char, string)[])> Conteudo()
        {
            var lista = new List<(string, (char, string)[])>();

            // Traced: this topic renders its title, a paragraph and a blank line, a heading, four
            // bullet lines, and a closing paragraph with a blank line.
            lista.Add(("Visão geral", new[]
            {
                ('p', "O Vértice Locação é um emissor de Faturas de Locação — um documento de controle (NÃO fiscal) usado para cobrar e comprovar o faturamento de aluguel de máquinas, equipamentos e veículos."),
                ('h', "Como funciona, em 4 passos"),
                ('b', "Cadastre o EMITENTE (a locadora) e o CLIENTE (o locatário)."),
                ('b', "Cadastre os ITENS LOCADOS (caminhão, retroescavadeira…) com o valor da diária."),
                ('b', "Crie uma NOVA FATURA, lance os itens e o período da medição."),
                ('b', "Clique em GERAR PDF para o documento pronto para imprimir/enviar."),
                ('p', "Todas as faturas ficam na tela inicial, e você pode gerar relatórios para o contador.")
            }));

            // Its last paragraph quotes the title of the final topic; renaming that topic leaves
            // this text stale, because nothing links the two.
            lista.Add(("Fatura de Locação (não fiscal)", new[]
            {
                ('p', "É o documento de cobrança do aluguel. Ele NÃO é uma nota fiscal — é um documento de controle interno, usado para registrar e comprovar o faturamento."),
                ('h', "Para que serve"),
                ('b', "Cobrar o cliente pela locação (com valor, período e vencimento)."),
                ('b', "Comprovar o faturamento para a contabilidade apurar os impostos depois."),
                ('h', "Importante"),
                ('p', "Como é um documento de controle, ele traz a observação legal de que a operação não está sujeita à emissão de Nota Fiscal de Serviços (veja o tópico \"A Lei 8.846/1994\").")
            }));

            // The bullets here are illustrative text only; the day count they mention is
            // calculated elsewhere, in the invoice editor this topic describes.
            lista.Add(("Medição e período", new[]
            {
                ('p', "MEDIÇÃO é a cobrança de um PERÍODO de uma locação de longo prazo. Em vez de cobrar tudo de uma vez, a locadora cobra por trechos (mensais, normalmente)."),
                ('h', "Exemplo"),
                ('b', "1ª Medição → período 01/01 a 31/01"),
                ('b', "2ª Medição → período 01/02 a 28/02"),
                ('b', "6ª Medição → período 01/12 a 11/12 (11 dias)"),
                ('h', "No sistema"),
                ('p', "No editor da fatura você informa o Nº da Medição e o Período (início e fim). O sistema calcula o TOTAL DE DIAS automaticamente e imprime tudo na fatura."),
                ('p', "Para o mês seguinte, use DUPLICAR: o sistema cria uma nova fatura já com a próxima medição (ex.: 6ª → 7ª).")
            }));

            lista.Add(("Emitente e Cliente", new[]
            {
                ('h', "Emitente (Locadora)"),
                ('p', "É a SUA empresa — quem aluga os equipamentos e emite a fatura. O sistema aceita várias empresas emitentes. Aqui você cadastra CNPJ, endereço, logotipo, chave PIX e dados bancários (que aparecem na fatura)."),
                ('h', "Cliente (Locatário)"),
                ('p', "É quem CONTRATA o aluguel (recebe a fatura). No cadastro você pode digitar o CNPJ e clicar em BUSCAR para preencher os dados automaticamente pela internet.")
            }));

            lista.Add(("Itens Locados (catálogo)", new[]
            {
                ('p', "É o catálogo dos bens que você aluga (caminhão basculante, retroescavadeira, escavadeira…), cada um com sua UNIDADE (diária, mês…) e VALOR padrão."),
                ('h', "Vantagem"),
                ('p', "Na fatura, use o botão \"Do catálogo\" para lançar um item já com descrição, unidade e valor preenchidos — é só ajustar a quantidade.")
            }));

            lista.Add(("Vencimento e pagamento (PIX)", new[]
            {
                ('h', "Vencimento"),
                ('p', "No editor da fatura, marque o campo Vencimento e escolha a data. Ela aparece em destaque na fatura."),
                ('h', "Pagamento (PIX / banco)"),
                ('p', "A chave PIX e os dados bancários vêm do cadastro do EMITENTE (Emitentes → Editar). Assim aparecem automaticamente em todas as faturas daquela empresa, facilitando o pagamento pelo cliente.")
            }));

            lista.Add(("Transporte / Volumes", new[]
            {
                ('p', "Seção OPCIONAL da fatura (fica desligada por padrão, deixando o documento mais limpo)."),
                ('h', "Quando usar"),
                ('p', "Se houve transporte do equipamento, abra a fatura → botão \"Transporte / Volumes\", marque \"Incluir no PDF\" e preencha transportadora, placa, frete e volumes.")
            }));

            // The number format shown is descriptive text; this form neither generates nor checks
            // numbers.
            lista.Add(("Numeração das faturas", new[]
            {
                ('p', "Cada fatura recebe um número automático no formato AAAA-NNN (ano + sequência), por emitente. Ex.: 2026-001, 2026-002…"),
                ('p', "O número também é usado como \"Nº de controle\" no documento.")
            }));

            lista.Add(("Duplicar (medição recorrente)", new[]
            {
                ('p', "Locação é cobrada mês a mês. Para não redigitar tudo, selecione uma fatura e clique em DUPLICAR (ou botão direito → Duplicar)."),
                ('h', "O que a cópia já traz"),
                ('b', "Emitente, cliente, obra e todos os itens copiados."),
                ('b', "Novo número e data de hoje."),
                ('b', "Medição incrementada (6ª → 7ª); o período fica em branco para você informar o novo mês.")
            }));

            lista.Add(("Relatórios e exportação", new[]
            {
                ('p', "No botão RELATÓRIOS você filtra as faturas por período, emitente, cliente ou obra, e vê o total faturado."),
                ('h', "Exportações"),
                ('b', "PDF do relatório: resumo com total por cliente e por obra (ótimo para o contador)."),
                ('b', "CSV: planilha para abrir no Excel."),
                ('b', "PDFs em lote: gera o PDF de todas as faturas do período numa pasta.")
            }));

            lista.Add(("Backup e segurança dos dados", new[]
            {
                ('p', "Todos os dados ficam no seu computador (banco local). Use o botão BACKUP para:"),
                ('b', "Exportar: salva uma cópia de tudo em um arquivo .db (guarde em pen drive/nuvem)."),
                ('b', "Restaurar: recupera os dados a partir de um backup."),
                ('p', "Faça backups com frequência para não perder informações.")
            }));

            lista.Add(("Licença e ativação", new[]
            {
                ('p', "O sistema tem 7 dias de avaliação gratuita. Depois, é necessário ativar (licença vitalícia)."),
                ('h', "Como ativar"),
                ('b', "Abra SOBRE → Ativar (ou o botão Comprar)."),
                ('b', "Após a compra, informe o e-mail e clique em Ativar — a ativação é automática pela internet."),
                ('b', "Você também pode ativar com um serial informado pela Vértice Sistemas.")
            }));

            // Last of the thirteen topics, so it appears at the bottom of the list box.
            lista.Add(("A Lei 8.846/1994", new[]
            {
                ('p', "A fatura traz a observação: \"Demonstrativo de locação, conforme Lei 8.846 de 21/01/1994, artigo 1º parágrafo II. Operação não sujeita à emissão de Nota Fiscal de Serviços, vedada a cobrança do ISS.\""),
                ('h', "O que isso significa"),
                ('p', "A locação de bens móveis (equipamentos, veículos) NÃO é um serviço — por isso não gera Nota Fiscal de Serviços nem ISS. A fatura serve como DEMONSTRATIVO/comprovante da locação e do faturamento."),
                ('p', "Importante: este sistema é uma ferramenta de controle. Para orientação fiscal e tributária, consulte sempre o seu contador.")
            }));

            // The returned list is stored in _dados and is never modified afterwards.
            return lista;
        }
    }
}
