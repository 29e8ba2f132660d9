namespace dradaria.utils.commonutil
{
    /// <summary>
    /// Registry value names of a Windows product key (under SOFTWARE\Microsoft\Windows NT\CurrentVersion
    /// and the like), which MSLicenseConfig uses as the keys of each product's probe entry.
    /// </summary>
    public static class RegistryConstants
    {
        public const string KEY_DIGITAL_ID = "DigitalProductId";
        public const string KEY_PRODUCT_ID = "ProductId";
        public const string KEY_PRODUCT_NAME = "ProductName";
    }
}
