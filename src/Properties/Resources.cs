namespace TordaVan.Properties
{
    /// <summary>
    /// Absolute pack URIs of the guide images (the blank placeholder until the art exists).
    /// </summary>
    internal static class Resources
    {
        internal const string Img_Main_Guide02 = "pack://application:,,,/Resources/Images/blank.png";
        internal const string Img_Main_Guide03 = "pack://application:,,,/Resources/Images/blank.png";
    }
}
