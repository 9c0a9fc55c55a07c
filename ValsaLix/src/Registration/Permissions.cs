namespace ValsaLix.Registration
{
    using System.Security.Principal;
    public static class Permissions
    {
        public static bool UserIsAdmin()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(user);
            // With UAC on, an unelevated token is not in this role, so this returns false.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
