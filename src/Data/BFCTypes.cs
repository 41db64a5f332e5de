namespace Zalbezo.Client.Data;

/// <summary>
/// Datentypen für das Backend.
/// </summary>
public static class BFCTypes
{
    public static readonly Dictionary<short, string> MsnTp = new Dictionary<short, string>()
    {
        { 1, "Erhaltungsmaßnahmen" },
        { 2, "Stark Eingreifende Maßnahmen" },
    };

    /// <summary>
    /// Liefert den Text zum Typ der Maßnahme.
    /// </summary>
    /// <param name="inm">Nummer der Maßnahme</param>
    /// <param name="ikt">Typ der Maßnahme</param>
    public static string GetMSTypeTxt(int inm, int ikt)
    {
        // The cast keeps only the low 16 bits, so 65537 matches key 1. Unknown codes return null.
        // The inm parameter is not used.
        return MsnTp.Any(p => p.Key == (short)ikt) ? MsnTp.FirstOrDefault(p => p.Key == (short)ikt).Value : null;
    }
}
