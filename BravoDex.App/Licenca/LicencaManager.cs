/*
 * Tracks this installation's trial or activation state. The constructor builds an installation
 * code from the machine name and system-volume serial, then loads signed records from two file
 * locations, merges them, and picks Adulterado, Ativado, Trial or Expirado. Each record holds the
 * first-use date, the latest date seen and any serial, signed with HMAC-SHA256, XOR-masked and
 * Base64-encoded, and Salvar rewrites both copies after each successful activation or load. A
 * separate plain-text file keeps the last day a trial reminder was shown, so DeveLembrarTrial
 * fires at most once per day.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace BravoDex.App.Licenca;

public class LicencaManager
{
    /// <summary>
    /// With first use on day 0, day 6 leaves 1 day remaining and day 7 leaves 0, which is Expirado.
    /// </summary>
    public const int DiasTrial = 7;

    /// <summary>
    /// Shared by the HMAC signature and the XOR mask, so changing it makes every existing record
    /// fail verification.
    /// </summary>
    private static readonly byte[] Chave =
        Encoding.UTF8.GetBytes("CHAVE_LICENCA_PLACEHOLDER");

    /// <summary>
    /// Earliest first-use date among the valid records; it starts the trial count.
    /// </summary>
    private DateTime _primeira;
    /// <summary>
    /// Latest date ever seen; if today falls behind it, the clock is treated as having been turned
    /// back.
    /// </summary>
    private DateTime _ultima;

    public EstadoLicenca Estado { get; private set; }
    public int DiasRestantes { get; private set; }
    public string CodigoInstalacao { get; }
    public string? Serial { get; private set; }

    /// <summary>
    /// Both Expirado and Adulterado block use.
    /// </summary>
    public bool PodeUsar => Estado == EstadoLicenca.Trial || Estado == EstadoLicenca.Ativado;

    public LicencaManager()
    {
        // Built before Carregar because a stored serial is validated against this code.
        CodigoInstalacao = SerialAlgoritmo.GerarCodigoInstalacao(ObterIdMaquina());
        Carregar();
    }

    /// <summary>
    /// A missing file is skipped, but a file that exists and fails to decode or verify marks the
    /// state as tampered, even if the other copy is valid.
    /// </summary>
    private void Carregar()
    {
        var hoje = DateTime.Today;
        DateTime? primeira = null, ultima = null;
        string? serialSalvo = null;
        bool adulterado = false;

        foreach (var caminho in Locais())
        {
            var dados = LerArquivo(caminho);
            if (dados == null) continue;
            if (!dados.Value.Ok) { adulterado = true; continue; }
            // Takes the earliest Primeira and the latest Ultima, so deleting or rolling back one
            // copy changes nothing while the other survives.
            if (primeira == null || dados.Value.Primeira < primeira) primeira = dados.Value.Primeira;
            if (ultima == null || dados.Value.Ultima > ultima) ultima = dados.Value.Ultima;
            if (!string.IsNullOrEmpty(dados.Value.Serial)) serialSalvo = dados.Value.Serial;
        }

        // With no readable file, as on a first run, both dates become today and the trial starts
        // now.
        _primeira = primeira ?? hoje;
        _ultima = ultima ?? hoje;

        // Allows one day of slack: if _ultima is the 10th, the 9th passes and the 8th marks
        // tampering.
        if (hoje < _ultima.AddDays(-1)) adulterado = true; // relógio voltou
        // Returns without Salvar, so the files stay as they were read.
        if (adulterado)
        {
            Estado = EstadoLicenca.Adulterado;
            DiasRestantes = 0;
            return;
        }

        // Moves the high-water mark forward; Salvar below persists it.
        if (hoje > _ultima) _ultima = hoje;

        // The serial must match this machine's code, so a record copied from another machine falls
        // through to the trial count.
        if (!string.IsNullOrEmpty(serialSalvo) && SerialAlgoritmo.ValidarSerial(CodigoInstalacao, serialSalvo))
        {
            Serial = serialSalvo;
            Estado = EstadoLicenca.Ativado;
            DiasRestantes = 0;
            Salvar(); // regrava já em formato válido
            return;
        }

        // Example: first use on the 1st and today the 5th gives 4 elapsed days and 3 remaining, so
        // the state is Trial.
        var decorridos = (hoje - _primeira).Days;
        DiasRestantes = Math.Max(0, DiasTrial - decorridos);
        Estado = DiasRestantes > 0 ? EstadoLicenca.Trial : EstadoLicenca.Expirado;
        Salvar(); // persiste a data de instalação
    }

    /// <summary>
    /// An invalid serial returns false and leaves the state unchanged. The serial is stored
    /// normalized, matching what ValidarSerial compares.
    /// </summary>
    public bool Ativar(string serialDigitado)
    {
        if (!SerialAlgoritmo.ValidarSerial(CodigoInstalacao, serialDigitado)) return false;
        Serial = SerialAlgoritmo.NormalizarCodigo(serialDigitado);
        Estado = EstadoLicenca.Ativado;
        DiasRestantes = 0;
        Salvar();
        return true;
    }

    // ---------- lembrete de proximidade do fim do trial ----------
    // No trial, indica que deve ser mostrado um lembrete com os dias restantes quando faltarem
    // `diasAntes` ou menos para vencer — no máximo uma vez por dia.

    public bool DeveLembrarTrial(int diasAntes = 2)
    {
        // With the default of 2, this returns true only when 2 or 1 days remain.
        if (Estado != EstadoLicenca.Trial) return false;
        if (DiasRestantes > diasAntes) return false;
        var ultimo = LerUltimoAviso();
        var hoje = DateTime.Today;
        // A missing or unreadable reminder file counts as never shown. The caller must call
        // RegistrarLembreteTrial after showing the reminder, or this keeps returning true all day.
        return ultimo == null || ultimo.Value != hoje;
    }

    /// <summary>
    /// Write failures are ignored; the only effect is that the reminder shows again.
    /// </summary>
    public void RegistrarLembreteTrial()
    {
        try
        {
            var caminho = CaminhoAviso();
            Directory.CreateDirectory(Path.GetDirectoryName(caminho)!);
            File.WriteAllText(caminho, DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        }
        catch { }
    }

    private static string CaminhoAviso() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "CyroTec", "BravoDex", "aviso_trial.txt");

    /// <summary>
    /// Returns null on a missing file, an I/O error, or text that is not exactly yyyy-MM-dd.
    /// </summary>
    private static DateTime? LerUltimoAviso()
    {
        try
        {
            return DateTime.TryParseExact(
                File.ReadAllText(CaminhoAviso()).Trim(),
                "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var d) ? d : null;
        }
        catch { return null; }
    }

    // ---------- armazenamento ----------
    // Conteúdo = Primeira|Ultima|Serial ; assinado por HMAC-SHA256 embutido.
    // Guardado em DUAS pastas (AppData + ProgramData) e ofuscado (XOR por rotação + Base64),
    // para não permitir editar o arquivo à mão. Trocar de computador zera tudo.

    private void Salvar()
    {
        // Stores dates only, joined by '|'; the serial field is empty while not activated.
        var corpo = $"{_primeira:yyyy-MM-dd}|{_ultima:yyyy-MM-dd}|{Serial ?? ""}";
        var assinatura = Convert.ToHexString(new HMACSHA256(Chave).ComputeHash(Encoding.UTF8.GetBytes(corpo)));
        // The signature goes after the last '|', which is where LerArquivo splits.
        var bruto = Encoding.UTF8.GetBytes(corpo + "|" + assinatura);
        var ofuscado = Convert.ToBase64String(Xor(bruto));

        // Each location is written on its own, so a failure on one, such as no permission, does
        // not stop the other.
        foreach (var caminho in Locais())
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(caminho)!);
                File.WriteAllText(caminho, ofuscado);
            }
            catch { }
        }
    }

    /// <summary>
    /// Null means the file is absent. Ok=false means it exists but fails Base64, signature or date
    /// parsing, which Carregar treats as tampering.
    /// </summary>
    private (bool Ok, DateTime Primeira, DateTime Ultima, string Serial)? LerArquivo(string caminho)
    {
        try
        {
            if (!File.Exists(caminho)) return null;
            var textoOfuscado = File.ReadAllText(caminho).Trim();
            var texto = Encoding.UTF8.GetString(Xor(Convert.FromBase64String(textoOfuscado)));
            var idx = texto.LastIndexOf('|');
            if (idx < 0) return (false, default, default, "");
            var corpo = texto[..idx];
            var assinaturaArq = texto[(idx + 1)..];
            var esperada = Convert.ToHexString(new HMACSHA256(Chave).ComputeHash(Encoding.UTF8.GetBytes(corpo)));
            if (!string.Equals(assinaturaArq, esperada, StringComparison.OrdinalIgnoreCase))
                return (false, default, default, "");

            var p = corpo.Split('|');
            var primeira = DateTime.ParseExact(p[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            var ultima = DateTime.ParseExact(p[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The serial field is optional and defaults to "".
            var serial = p.Length > 2 ? p[2] : "";
            return (true, primeira, ultima, serial);
        }
        catch { return (false, default, default, ""); }
    }

    /// <summary>
    /// Masks with the key repeated cyclically. Applying it twice gives back the input, so the same
    /// call both masks and unmasks.
    /// </summary>
    private static byte[] Xor(byte[] data)
    {
        var r = new byte[data.Length];
        for (var i = 0; i < data.Length; i++) r[i] = (byte)(data[i] ^ Chave[i % Chave.Length]);
        return r;
    }

    /// <summary>
    /// Per-user local app data first, then machine-wide common app data; both are read and written.
    /// </summary>
    private static IEnumerable<string> Locais()
    {
        yield return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "CyroTec", "BravoDex", "lic.dat");
        yield return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "CyroTec", "BravoDex", "lic.dat");
    }

    /// <summary>
    /// Machine name plus the system volume serial as 8 hex digits. If the call throws, serie stays
    /// 0 and the id rests on the name alone.
    /// </summary>
    private static string ObterIdMaquina()
    {
        uint serie = 0;
        try
        {
            // The root of the system folder's drive, such as "C:\"; the fallback is used when the
            // root is null.
            var drive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)) ?? "C:\\";
            GetVolumeInformation(drive, null, 0, out serie, out _, out _, null, 0);
        }
        catch { }
        return $"{Environment.MachineName}|{serie:X8}";
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool GetVolumeInformation(
        string rootPathName, StringBuilder? volumeNameBuffer, int volumeNameSize,
        out uint volumeSerialNumber, out uint maximumComponentLength,
        out uint fileSystemFlags, StringBuilder? fileSystemNameBuffer, int fileSystemNameSize);
}
