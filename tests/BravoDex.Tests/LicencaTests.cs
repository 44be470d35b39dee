/*
 * Checks LicencaManager and SerialAlgoritmo against whatever licence state the machine already
 * has. Rejected serials must leave that state unchanged. The installation code must be stable and
 * well formed. Normalisation must strip separators and case.
 */
using System.Text.RegularExpressions;
using BravoDex.App.Licenca;

namespace BravoDex.Tests;

/// <summary>Regras que valem em qualquer estado da licença; os arquivos de licença não são tocados à mão.</summary>
public class LicencaTests
{
    [Fact]
    public void Serial_errado_ou_vazio_e_recusado_sem_mudar_o_estado()
    {
        var lic = new LicencaManager();
        // The snapshot is taken as a tuple so that one tuple equality at the end compares all
        // three values, whatever the starting state is.
        var (estado, dias, serial) = (lic.Estado, lic.DiasRestantes, lic.Serial);

        Assert.False(lic.Ativar(""));
        Assert.False(lic.Ativar("AAAAA-BBBBB-CCCCC-DDDDD"));
        // The installation code itself is passed in as a serial, so it must not validate as its
        // own activation key.
        Assert.False(lic.Ativar(lic.CodigoInstalacao));

        Assert.Equal((estado, dias, serial), (lic.Estado, lic.DiasRestantes, lic.Serial));
        Assert.Equal(lic.Estado is EstadoLicenca.Trial or EstadoLicenca.Ativado, lic.PodeUsar);
        // A second manager must compute the same code, so the code does not vary from one instance
        // to another.
        Assert.Equal(lic.CodigoInstalacao, new LicencaManager().CodigoInstalacao);
    }

    [Fact]
    public void Codigo_de_instalacao_tem_tres_grupos_de_quatro_sem_I_O_0_1()
    {
        var codigo = SerialAlgoritmo.GerarCodigoInstalacao("MAQUINA|0000ABCD");

        // The character classes skip I, O, 0 and 1. The code must be the same for equal input and
        // must change when the text before the pipe changes.
        Assert.Matches(new Regex("^[A-HJ-NP-Z2-9]{4}-[A-HJ-NP-Z2-9]{4}-[A-HJ-NP-Z2-9]{4}$"), codigo);
        Assert.Equal(codigo, SerialAlgoritmo.GerarCodigoInstalacao("MAQUINA|0000ABCD"));
        Assert.NotEqual(codigo, SerialAlgoritmo.GerarCodigoInstalacao("OUTRA|0000ABCD"));
    }

    [Fact]
    public void Normalizacao_ignora_tracos_espacos_e_caixa()
    {
        Assert.Equal("AB12CD", SerialAlgoritmo.NormalizarCodigo(" ab-12 c-d "));
        Assert.Equal("", SerialAlgoritmo.NormalizarCodigo(""));
        Assert.False(SerialAlgoritmo.ValidarSerial("ABCD-EFGH-JKLM", ""));
    }
}
