namespace GallaTor.Serilog;

/// <summary>
/// Sinks que la section "Serilog" peut activer / Sinks the "Serilog" section can turn on.
/// </summary>
[Flags]
public enum SerilogSinks
{
    /// <summary>
    /// The values are powers of two so they combine: Console | File is 3.
    /// </summary>
    None = 0,
    Console = 1,
    File = 2,
}
