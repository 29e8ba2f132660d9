namespace dradaria.agent.framework.WindowsUpdate
{
    /// <summary>
    /// Update classification, as the patch monitor counts updates.
    /// </summary>
    public enum Category
    {
        Security,
        Critical,
        Sp,
        Rollup,
        FeaturePack,
        Update,
        Driver,
        DefinitionFile,
        Tools,
        Unknown,
        Upgrades
    }
}
