/*
 * Shows the invoices in a grid, filtered by the search box text, with a toolbar, dropdown menus
 * and a right-click menu that all lead to the same small set of actions. Each action reads the
 * current row through Selecionada, does its work (edit dialog, duplicate, PDF, delete, backup),
 * and then usually calls Recarregar. Recarregar rebinds the grid and rewrites the stats line with
 * record counts and license state. The layout is built once in the constructor. When the window is
 * first shown it gives the trial reminder and starts a silent background update check, whose
 * dialogs are sent back to the UI thread with BeginInvoke.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BravoDex.App.Ui;
using BravoDex.App.Licenca;
using BravoDex.Core.Data;
using BravoDex.Core.Models;
using BravoDex.Core.Pdf;

namespace BravoDex.App;

public sealed class MainForm : Form
{
    /// <summary>
    /// The three repositories are created once per window and shared by Recarregar and the action
    /// handlers; FaturaRepositorio supplies both the summary rows for the grid and the full
    /// invoices that the actions reload by Id.
    /// </summary>
    private readonly FaturaRepositorio _faturas = new();
    private readonly EmpresaRepositorio _empresas = new();
    private readonly ClienteRepositorio _clientes = new();

    /// <summary>
    /// Bound to a list of FaturaResumo, so Selecionada can cast the current row's bound item back
    /// to that type.
    /// </summary>
    private readonly DataGridView _grade = new();
    private readonly SearchBox _busca = new();
    /// <summary>
    /// Filled only by Recarregar with counts plus the license suffix from TextoLicenca.
    /// </summary>
    private readonly Label _stats = new()
        { Font = new Font("Segoe UI", 10.5f), ForeColor = UiTheme.Sub, AutoSize = true };

    public MainForm()
    {
        Text = "Horizon Locação — Faturas de Locação";
        StartPosition = FormStartPosition.CenterScreen;
        MinimumSize = new Size(1000, 640);
        Size = new Size(1200, 740);
        WindowState = FormWindowState.Maximized;
        BackColor = UiTheme.Fundo;
        Font = UiTheme.Base;
        Icon = Recursos.IconeJanela();

        Controls.Add(ConstruirCorpo());
        Recarregar();

        // Ao exibir a janela: lembra o tempo restante de avaliação e
        // checa atualização (assíncrono, silencioso).
        Shown += (_,_) => { LembrarTrial(); VerificarAtualizacao(silencioso: true); };
    }

    /// <summary>
    /// Runs the check on a thread-pool task so the window stays responsive, and sends every
    /// MessageBox back through BeginInvoke because the code after the await may run off the UI
    /// thread. With silencioso true, the "already up to date" notice and the failure warning are
    /// suppressed, but an available update still prompts the user.
    /// </summary>
    private void VerificarAtualizacao(bool silencioso)
    {
        _ = Task.Run(async () =>
        {
            try
            {
                var info = await Core.Servicos.AtualizacaoService.VerificarAsync();
                BeginInvoke(new Action(() =>
                {
                    // A null result means no newer version was reported.
                    if (info is null)
                    {
                        if (!silencioso)
                            MessageBox.Show(this,
                                "Você já está na versão mais recente (" +
                                Core.Servicos.AtualizacaoService.VersaoAtual.ToString(3) + ").",
                                "Atualização", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    // The notes block is only added when it is not blank, followed by a blank line
                    // before the question.
                    var txt = $"Nova versão disponível: {info.VersaoTexto}\n" +
                              $"Versão instalada: {Core.Servicos.AtualizacaoService.VersaoAtual.ToString(3)}\n\n" +
                              (string.IsNullOrWhiteSpace(info.Notas) ? "" : info.Notas + "\n\n") +
                              "Deseja baixar agora?";
                    // Short-circuit order: the URL is opened only after a Yes answer and only if
                    // it is not blank, so Yes with an empty Url does nothing.
                    if (MessageBox.Show(this, txt, "Atualização disponível",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes
                        && !string.IsNullOrWhiteSpace(info.Url))
                        SuporteForm.Abrir(info.Url);
                }));
            }
            catch
            {
                // Any exception from the check or the dialog setup lands here; in silent mode it
                // is swallowed with no message.
                if (!silencioso)
                    BeginInvoke(new Action(() => MessageBox.Show(this,
                        "Não foi possível verificar atualizações agora. Verifique sua conexão com a internet.",
                        "Atualização", MessageBoxButtons.OK, MessageBoxIcon.Warning)));
            }
        });
    }

    // Avisa o tempo restante de avaliação, quando for hora de lembrar.
    private void LembrarTrial()
    {
        var lic = Program.Licenca;
        // No license object, or DeveLembrarTrial returning false, means no reminder at all.
        if (lic is null || !lic.DeveLembrarTrial(2)) return;
        // The reminder is recorded before the message box opens.
        lic.RegistrarLembreteTrial();
        MessageBox.Show(
            $"Sua avaliação termina em {lic.DiasRestantes} dia(s).\n\n" +
            "Para continuar usando após esse período, ative o produto em \"Sobre → Ativar\".",
            "Horizon Locação — Avaliação", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private Control ConstruirCorpo()
    {
        var corpo = new Panel { Dock = DockStyle.Fill, Padding = new Padding(24, 16, 24, 22) };

        // preenche o espaço restante (por último, por causa do z-order do Dock)
        corpo.Controls.Add(ConstruirGrade());
        // Top-docked panels stack in reverse of the order they are added. The last one added sits
        // highest, so the screen shows Cabecalho, then Toolbar, then SubBarra, with the grid
        // filling the rest.
        corpo.Controls.Add(SubBarra());
        corpo.Controls.Add(Toolbar());
        corpo.Controls.Add(Cabecalho());
        return corpo;
    }

    private Control Cabecalho()
    {
        // A height of 66 leaves room for the title at y=2 and the stats label at y=40.
        var painel = new Panel { Dock = DockStyle.Top, Height = 66 };
        painel.Controls.Add(new Label
        {
            Text = "Faturas de Locação",
            Font = new Font("Segoe UI Semibold", 19f, FontStyle.Bold),
            ForeColor = UiTheme.Texto, AutoSize = true, Location = new Point(0, 2),
        });
        _stats.Location = new Point(3, 40);
        painel.Controls.Add(_stats);
        return painel;
    }

    private Control Toolbar()
    {
        // The flow panel wraps buttons onto extra rows when the window is narrow, and
        // GrowAndShrink lets its docked height follow the number of rows, pushing SubBarra and the
        // grid down.
        var faixa = new FlowLayoutPanel
        {
            Dock = DockStyle.Top, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
            WrapContents = true, Padding = new Padding(0, 2, 0, 6),
        };

        // The new-invoice button passes id 0 to AbrirEditor, while the edit path passes the
        // selected row's Id.
        faixa.Controls.Add(BotaoTool("Nova Fatura", "nova-fatura", "🧾", UiTheme.Primaria, Color.White, () => AbrirEditor(0)));
        faixa.Controls.Add(BotaoTool("Abrir / Editar",      "editar",     "✏️", Color.White, UiTheme.Texto, EditarSelecionada));
        faixa.Controls.Add(BotaoTool("Duplicar",        "copiar", "📋", Color.White, UiTheme.Texto, DuplicarSelecionada));
        faixa.Controls.Add(BotaoTool("Gerar PDF",  "gerar-pdf", "🖨️", Color.White, UiTheme.Verde, GerarPdfSelecionada));
        faixa.Controls.Add(BotaoTool("Excluir",        "excluir", "🗑️", Color.White, UiTheme.Vermelho, ExcluirSelecionada));
        faixa.Controls.Add(Separador());
        // Each register form is modal and is followed by Recarregar, because the emitente and
        // cliente counts in the stats line can change while it is open.
        faixa.Controls.Add(BotaoMenu("Cadastros", "emitentes", "🏢", m =>
        {
            m.Items.Add("Emitentes (Locadoras)", Icones.Obter("emitentes", "🏢", 18), (_,_) => { using var f = new EmpresasForm(); f.ShowDialog(this); Recarregar(); });
            m.Items.Add("Clientes (Locatários)",      Icones.Obter("clientes", "👥", 18), (_,_) => { using var f = new ClientesForm(); f.ShowDialog(this); Recarregar(); });
            m.Items.Add("Itens Locados (catálogo)",      Icones.Obter("equipamentos", "🚚", 18), (_,_) => { using var f = new EquipamentosForm(false); f.ShowDialog(this); Recarregar(); });
        }));
        faixa.Controls.Add(BotaoTool("Relatórios", "relatorio", "📊", Color.White, UiTheme.Texto, () => { using var f = new RelatorioForm(); f.ShowDialog(this); Recarregar(); }));
        faixa.Controls.Add(BotaoMenu("Backup", "backup", "💾", m =>
        {
            m.Items.Add("Exportar backup…", Icones.Obter("salvar", "💾", 18), (_,_) => ExportarBackup());
            m.Items.Add("Restaurar backup…", Icones.Obter("atualizar", "🔄", 18), (_,_) => RestaurarBackup());
        }));
        faixa.Controls.Add(BotaoMenu("Ajuda", "ajuda", "📖", m =>
        {
            m.Items.Add("Central de Ajuda", Icones.Obter("ajuda", "📖", 18), (_,_) => { using var f = new AjudaForm(); f.ShowDialog(this); });
            m.Items.Add("Suporte / Contato", Icones.Obter("suporte", "💬", 18), (_,_) => { using var f = new SuporteForm(); f.ShowDialog(this); });
            m.Items.Add("Verificar atualizações", Icones.Obter("atualizar", "🔄", 18), (_,_) => VerificarAtualizacao(false));
            // SobreForm receives the license object, and the reload afterward rewrites the license
            // suffix in the stats line.
            m.Items.Add("Sobre", Icones.Obter("sobre", "ℹ️", 18), (_,_) => { using var f = new SobreForm(Program.Licenca); f.ShowDialog(this); Recarregar(); });
        }));
        return faixa;
    }

    // Botão que abre um menu (para agrupar opções de cadastro/backup/ajuda).
    private Button BotaoMenu(string texto, string slug, string emoji, Action<ContextMenuStrip> preencher)
    {
        // The callback fills the menu. The button gets an empty action from BotaoTool, and a
        // second Click handler opens the menu at Point(0, b.Height), just under the button's
        // bottom-left corner.
        var menu = new ContextMenuStrip { Font = UiTheme.Base };
        preencher(menu);
        var b = BotaoTool(texto + "  ▾", slug, emoji, Color.White, UiTheme.Texto, () => { });
        b.Click += (_,_) => menu.Show(b, new Point(0, b.Height));
        return b;
    }

    private static Control Separador() => new Panel
    {
        Width = 1, Height = 34, BackColor = UiTheme.Borda,
        Margin = new Padding(6, 8, 12, 0),
    };

    // Botão com ícone + texto.
    private Button BotaoTool(string texto, string slug, string emoji, Color fundo, Color frente, Action aoClicar)
    {
        // A white background selects the secondary style, and any other colour becomes a primary
        // button in that colour; in this toolbar only the new-invoice button passes a non-white
        // colour.
        var b = fundo == Color.White ? UiTheme.BotaoSecundario(texto) : UiTheme.BotaoPrimario(texto, fundo);
        UiTheme.ComIcone(b, slug, emoji, 20, frente);
        b.AutoSize = true;                   // ajusta a largura ao ícone + texto
        b.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // The minimum size keeps short labels at 110x44 while AutoSize widens buttons with longer
        // text.
        b.MinimumSize = new Size(110, 44);
        b.Padding = new Padding(14, 8, 16, 8);
        b.Margin = new Padding(0, 4, 8, 0);
        b.Click += (_,_) => aoClicar();
        return b;
    }

    private Control SubBarra()
    {
        // The label column takes the remaining width and the search box column is fixed at 320
        // pixels.
        var barra = new TableLayoutPanel
        {
            Dock = DockStyle.Top, Height = 48, ColumnCount = 2, RowCount = 1,
        };
        barra.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        barra.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 320f));

        barra.Controls.Add(new Label
        {
            Text = "Lista de faturas", Font = UiTheme.Negrito, ForeColor = UiTheme.Sub,
            AutoSize = true, Margin = new Padding(2, 12, 0, 0),
        }, 0, 0);

        _busca.Dica = "Buscar por número, cliente ou obra…";
        _busca.Dock = DockStyle.Fill;
        _busca.Margin = new Padding(0, 6, 0, 6);
        // Every change of the search text runs a full reload, and the filtering itself is done by
        // ListarResumo.
        _busca.BuscaChanged += (_,_) => Recarregar();
        barra.Controls.Add(_busca, 1, 0);

        return barra;
    }

    private Control ConstruirGrade()
    {
        UiTheme.EstilizarGrade(_grade);
        _grade.Dock = DockStyle.Fill;
        // With auto-generation off, only the six declared columns appear, and each
        // DataPropertyName must match a FaturaResumo property; formatting such as DataEmissaoBr
        // and ValorFormatado comes from those properties, not from the grid.
        _grade.AutoGenerateColumns = false;

        _grade.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Número", DataPropertyName = "Numero", Width = 110 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Emissão", DataPropertyName = "DataEmissaoBr", Width = 110 });
        // The three fill columns share leftover width in a 32:32:24 ratio; for example, 880 pixels
        // left over gives 320, 320 and 240.
        _grade.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Emitente", DataPropertyName = "EmitenteNome", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 32 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Cliente", DataPropertyName = "DestNome", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 32 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
            { HeaderText = "Obra", DataPropertyName = "Obra", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, FillWeight = 24 });
        _grade.Columns.Add(new DataGridViewTextBoxColumn
        {
            HeaderText = "Valor", DataPropertyName = "ValorFormatado", Width = 140,
            DefaultCellStyle = new DataGridViewCellStyle
                { Alignment = DataGridViewContentAlignment.MiddleRight, Font = UiTheme.Negrito, Padding = new Padding(0,0,8,0) },
        });

        // RowIndex is -1 for the header row, so double-clicking a header does not open the editor.
        _grade.CellDoubleClick += (_,e) => { if (e.RowIndex >= 0) EditarSelecionada(); };
        _grade.CellMouseDown += (_,e) =>
        {
            // Clique direito: selecionar a linha para o menu de contexto agir nela.
            if (e.Button == MouseButtons.Right && e.RowIndex >= 0)
                _grade.CurrentCell = _grade.Rows[e.RowIndex].Cells[0];
        };

        // Shared with the toolbar actions: both routes call the same handlers, which read the row
        // through Selecionada.
        _grade.ContextMenuStrip = MenuContexto();
        return _grade;
    }

    private ContextMenuStrip MenuContexto()
    {
        var menu = new ContextMenuStrip { Font = UiTheme.Base };

        var abrir = menu.Items.Add("Abrir / Editar", Icones.Obter("editar", "✏️", 18), (_,_) => EditarSelecionada());
        var duplicar = menu.Items.Add("Duplicar (nova medição)", Icones.Obter("copiar", "📋", 18), (_,_) => DuplicarSelecionada());
        var pdf = menu.Items.Add("Gerar PDF", Icones.Obter("gerar-pdf", "🖨️", 18), (_,_) => GerarPdfSelecionada());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Nova fatura", Icones.Obter("nova-fatura", "🧾", 18), (_,_) => AbrirEditor(0));
        var excluir = menu.Items.Add("Excluir", Icones.Obter("excluir", "🗑️", 18), (_,_) => ExcluirSelecionada());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Atualizar lista", Icones.Obter("atualizar", "🔄", 18), (_,_) => Recarregar());

        // Checked each time the menu opens; with no selected row, only "Nova fatura" and
        // "Atualizar lista" stay enabled.
        menu.Opening += (_,e) =>
        {
            var tem = Selecionada() is not null;
            abrir.Enabled = duplicar.Enabled = pdf.Enabled = excluir.Enabled = tem;
        };
        return menu;
    }

    private void Recarregar()
    {
        // The raw search box text goes straight to the repository.
        var lista = _faturas.ListarResumo(_busca.Text);
        // Clearing DataSource drops the previous binding before the freshly materialized list is
        // attached.
        _grade.DataSource = null;
        _grade.DataSource = lista.ToList();

        // SafeCount turns a failing count into 0 so the stats line still renders. Example output:
        // "12 faturas • 2 emitentes • 5 clientes", followed by the license suffix.
        _stats.Text =
            $"{SafeCount(_faturas.Contar)} faturas   •   {SafeCount(_empresas.Contar)} emitentes   •   {SafeCount(_clientes.Contar)} clientes" +
            TextoLicenca();
    }

    /// <summary>
    /// Returns null when there is no current row or its bound item is not a FaturaResumo; every row
    /// action checks for this before doing anything.
    /// </summary>
    private FaturaResumo? Selecionada() => _grade.CurrentRow?.DataBoundItem as FaturaResumo;

    /// <summary>
    /// The grid reloads after the dialog closes, whatever the dialog result, because the result is
    /// never checked.
    /// </summary>
    private void AbrirEditor(int id)
    {
        using var f = new FaturaEditForm(id);
        f.ShowDialog(this);
        Recarregar();
    }

    private void EditarSelecionada()
    {
        var sel = Selecionada();
        if (sel is null) { Informar("Selecione uma fatura na lista."); return; }
        AbrirEditor(sel.Id);
    }

    private void DuplicarSelecionada()
    {
        var sel = Selecionada();
        if (sel is null) { Informar("Selecione uma fatura para duplicar."); return; }
        // The full invoice is reread because the summary row does not carry all fields; if it is
        // no longer found, the method returns with no message.
        var orig = _faturas.ObterPorId(sel.Id);
        if (orig is null) return;

        // No Id, Numero or due date is copied, the status is reset to "Rascunho", and the issue
        // date becomes today. The measurement label advances: MedicaoNumero 3 gives "4ª Medição",
        // while 0 or less gives an empty string.
        var copia = new Fatura
        {
            EmpresaId = orig.EmpresaId, ClienteId = orig.ClienteId,
            Obra = orig.Obra, NaturezaOperacao = orig.NaturezaOperacao,
            // Próxima medição sugerida (a seguinte), senão em branco.
            Medicao = orig.MedicaoNumero > 0
                ? $"{orig.MedicaoNumero + 1}ª Medição"
                : "",
            DataEmissao = DateTime.Today.ToString("yyyy-MM-dd"),
            Vencimento = "",
            InformacoesComplementares = orig.InformacoesComplementares,
            TextoLegal = orig.TextoLegal,
            DestNome = orig.DestNome, DestCpfCnpj = orig.DestCpfCnpj, DestInscricaoEstadual = orig.DestInscricaoEstadual,
            DestEndereco = orig.DestEndereco, DestBairro = orig.DestBairro, DestMunicipio = orig.DestMunicipio,
            DestUf = orig.DestUf, DestCep = orig.DestCep, DestTelefone = orig.DestTelefone,
            MostrarTransporte = orig.MostrarTransporte,
            TranspNome = orig.TranspNome, TranspCnpj = orig.TranspCnpj, TranspPlaca = orig.TranspPlaca,
            TranspUf = orig.TranspUf, TranspMunicipio = orig.TranspMunicipio, FretePorConta = orig.FretePorConta,
            VolQuantidade = orig.VolQuantidade, VolEspecie = orig.VolEspecie, VolPesoBruto = orig.VolPesoBruto,
            Situacao = "Rascunho",
        };
        // Each item is copied into a new FaturaItem, so the copy shares no item objects with the
        // original; ValorTotal is copied as stored, not recomputed.
        foreach (var it in orig.Itens)
            copia.Itens.Add(new FaturaItem
            {
                Descricao = it.Descricao, Unidade = it.Unidade,
                Quantidade = it.Quantidade, ValorUnitario = it.ValorUnitario, ValorTotal = it.ValorTotal,
            });

        // The copy goes to the editor overload that takes a Fatura object instead of an id, and
        // nothing in this method saves it.
        using var f = new FaturaEditForm(copia);
        f.ShowDialog(this);
        Recarregar();
    }

    private void GerarPdfSelecionada()
    {
        var sel = Selecionada();
        if (sel is null) { Informar("Selecione uma fatura na lista."); return; }
        var fatura = _faturas.ObterPorId(sel.Id);
        if (fatura is null) return;
        // FaturaPdf.Salvar needs the issuing company as well as the invoice, so a missing emitente
        // stops the method before any folder or file is touched.
        var empresa = _empresas.ObterPorId(fatura.EmpresaId);
        if (empresa is null)
        {
            MessageBox.Show("Emitente da fatura não encontrado.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        try
        {
            // Files go to a "Faturas" folder under Db.RaizDados, named after the invoice number;
            // for example, Numero 125 becomes Fatura_125.pdf, so generating the same invoice again
            // targets the same path.
            var dir = Path.Combine(Db.RaizDados, "Faturas");
            Directory.CreateDirectory(dir);
            var arq = Path.Combine(dir, "Fatura_" + fatura.Numero + ".pdf");
            FaturaPdf.Salvar(fatura, empresa, arq);
            // UseShellExecute opens the file with the system's associated program; errors from
            // writing the file or launching it both reach the catch below.
            Process.Start(new ProcessStartInfo(arq) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            MessageBox.Show("Falha ao gerar o PDF:\n\n" + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ExcluirSelecionada()
    {
        var sel = Selecionada();
        if (sel is null) { Informar("Selecione uma fatura na lista."); return; }
        // Only an explicit Yes deletes the invoice; any other answer returns before the repository
        // is touched.
        if (MessageBox.Show($"Excluir a fatura {sel.Numero}?", "Confirmar",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        _faturas.Excluir(sel.Id);
        Recarregar();
    }

    private void ExportarBackup()
    {
        using var dlg = new FolderBrowserDialog { Description = "Escolha a pasta para salvar o backup" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            // Receives the chosen folder and the current time, and returns the path of the backup
            // file it created, which the message below shows.
            var arq = Core.Servicos.Backup.Exportar(dlg.SelectedPath, DateTime.Now);
            MessageBox.Show($"Backup criado com sucesso:\n\n{arq}", "Backup", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Falha ao exportar backup:\n\n" + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void RestaurarBackup()
    {
        using var dlg = new OpenFileDialog
        {
            Title = "Selecionar backup",
            Filter = "Backup Horizon Locação (*.db)|*.db|Todos (*.*)|*.*",
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // Restoring replaces all current data, so it needs a second confirmation after the file is
        // chosen.
        if (MessageBox.Show("Restaurar este backup vai SUBSTITUIR todos os dados atuais.\n\nDeseja continuar?",
                "Confirmar restauração", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        try
        {
            Core.Servicos.Backup.Restaurar(dlg.FileName);
            // The reload runs only after a successful restore, so the grid and counts reflect the
            // restored database; on failure the old list stays on screen.
            Recarregar();
            MessageBox.Show("Backup restaurado com sucesso.", "Backup", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Falha ao restaurar backup:\n\n" + ex.Message, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    // Texto do estado de licença exibido na faixa de estatísticas.
    private static string TextoLicenca() =>
        Program.Licenca?.Estado switch
        {
            EstadoLicenca.Trial    => $"   •   Avaliação: {Program.Licenca!.DiasRestantes} dia(s) restantes",
            EstadoLicenca.Ativado  => "   •   ✅ Ativado",
            _                       => "",
        };

    private static void Informar(string msg) =>
        MessageBox.Show(msg, "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Information);

    /// <summary>
    /// Any exception from the count function yields 0 instead of breaking the stats line.
    /// </summary>
    private static int SafeCount(Func<int> f) { try { return f(); } catch { return 0; } }
}
