namespace BravoDex.App.Licenca;

/// <summary>
/// Only Trial and Ativado allow use, as checked in PodeUsar.
/// </summary>
public enum EstadoLicenca
{
    Trial,      // dentro do período de avaliação
    Expirado,   // avaliação acabou
    Ativado,    // serial válido para esta instalação
    Adulterado  // relógio voltou/arquivo corrompido
}
