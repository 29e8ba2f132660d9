/*
 * Defines a pattern record that matches updates by title, product GUID, architecture and optional
 * size, and a provider that gives the generic metadata base class the archive, file and root names
 * for these records.
 */
using System;
using dradaria.agent.framework.PatchManagement.MetadataProviders;
using dradaria.agent.framework.PatchManagement.Objects;

namespace dradaria.agent.framework.PatchManagement.Searchers.WUAScannerWrapper
{
    public class OomTroublemakerPattern
    {
        public string TitlePattern { get; set; }
        public string ProductGuid { get; set; }
        public string Architecture { get; set; }
        /// <summary>
        /// Nullable, so a pattern can leave the size unset.
        /// </summary>
        public int? Size { get; set; }
    }

    internal class OomTroubleMakerPatternProvider : AbstractMetadataProvider<OomTroublemakerPattern>
    {
        public OomTroubleMakerPatternProvider(IAgentLog logger)
            : base(logger) { }

        /// <summary>
        /// These three names are constants handed to the base class; the XML root matches the inner
        /// file's base name.
        /// </summary>
        protected override string ArchiveFileName
        {
            get { return "PatchDirectives.zip"; }
        }

        protected override string InnerFileName
        {
            get { return "PatchDirectives.xml"; }
        }

        protected override string XmlRoot
        {
            get { return "PatchDirectives"; }
        }

        /// <summary>
        /// Per-update record holding identifier, title, size, superseded flag and release date.
        /// </summary>
        public class OomCandidate
        {
            public string Guid { get; set; }
            public string Title { get; set; }
            public int Size { get; set; }

            public bool IsSuperseded { get; set; }

            public DateTime ReleaseDate { get; set; }
        }
    }
}
