namespace ValreNor
{
    /// <summary>
    /// Keystrokes shared by the parsers.
    /// </summary>
    internal static class AppConstants
    {
        // Carriage return, typed by SendKeys as the Enter key that ends each reading.
        public const string CR = "\r";
    }
}
