namespace FireFormInterfaces.Forms2023
{
    /// <summary>
    /// Marks a 1042-S record; the rules only ask whether a record is one.
    /// </summary>
    public interface I_1042_S
    {
    }

    /// <summary>
    /// Marks a 1095-B record; the rules only ask whether a record is one.
    /// </summary>
    public interface I_1095_B
    {
    }
}
