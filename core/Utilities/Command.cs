namespace GarroTra.Utilities
{
    /// <summary>Sections of the help pages, passed as ?index=N.</summary>
    public static class Command
    {
        public const int HELP_MIRROR = 1;
    }
}
