namespace GarroTra.Utilities
{
    public static class StringHelper
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
