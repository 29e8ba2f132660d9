namespace dradaria.agent.AVDefenderUtil.NOVAProductStatus
{
    /// <summary>
    /// The product status as the AV engine gives it (JSON, names matched ignoring case): its
    /// modules, whether a reboot is needed, the antispyware module, the signatures' age in days
    /// and the product version. Flags are 1 for yes and 0 for no.
    /// </summary>
    public class NovaProductStatus
    {
        public NovaProductStatusModules Modules { get; set; }
        public int RebootRequired { get; set; }
        public NovaProductStatusAspy Aspy { get; set; }
        public double SignatureAge { get; set; }
        public string Version { get; set; }
    }

    public class NovaProductStatusModules
    {
        public NovaProductStatusAph Aph { get; set; }
        public NovaProductStatusAv Av { get; set; }
        public NovaProductStatusFw Fw { get; set; }
        public NovaProductStatusUc Uc { get; set; }
        public NovaProductStatusLicense License { get; set; }
        public NovaProductStatusUpdate Update { get; set; }
    }

    /// <summary>Privacy control.</summary>
    public class NovaProductStatusAph
    {
        public int Enabled { get; set; }
        public int Installed { get; set; }
    }

    /// <summary>Antispyware.</summary>
    public class NovaProductStatusAspy
    {
        public int Enabled { get; set; }
        public int Installed { get; set; }
    }

    /// <summary>Antivirus.</summary>
    public class NovaProductStatusAv
    {
        public int Enabled { get; set; }
        public int Installed { get; set; }
    }

    /// <summary>Firewall.</summary>
    public class NovaProductStatusFw
    {
        public int Enabled { get; set; }
        public int Installed { get; set; }
    }

    /// <summary>User control.</summary>
    public class NovaProductStatusUc
    {
        public int Enabled { get; set; }
        public int Installed { get; set; }
    }

    public class NovaProductStatusLicense
    {
        public int Enabled { get; set; }
    }

    /// <summary>
    /// The signature update: the last one (Unix seconds), whether updates are on, and the
    /// Updatesigam value as the engine gives it.
    /// </summary>
    public class NovaProductStatusUpdate
    {
        public long Lastupdate { get; set; }
        public int Enabled { get; set; }
        public string Updatesigam { get; set; }
    }
}
