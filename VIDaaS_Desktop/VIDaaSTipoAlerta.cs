namespace VIDaaS_Desktop
{
    /// <summary>
    /// Tipos de alerta da janela Alerta.
    /// </summary>
    public enum VIDaaSTipoAlerta
    {
        /// <summary>
        /// warning is the only member, so it is also the default (zero) value.
        /// </summary>
        warning,
    }
}
