namespace ValsaLix.Registration
{
    /// <summary>
    /// How far the program is unlocked: Trial while the trial days last, Demo once they are over
    /// (no saving), Full once a valid product key is registered.
    /// </summary>
    public enum RegistrationMode
    {
        Trial,
        Demo,
        Full
    }
}
