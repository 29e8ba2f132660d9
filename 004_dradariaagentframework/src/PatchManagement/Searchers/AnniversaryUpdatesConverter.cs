using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using dradaria.agent.framework.PatchManagement.Objects;
using dradaria.agent.framework.PatchManagement.MetadataProviders;
using dradaria.agent.framework.PatchManagement.Utilities;
using Microsoft.Win32;

namespace dradaria.agent.framework.PatchManagement.Searchers
{
	/// <summary>
	/// This class is used to convert the patches found by the wua searcher. Because Microsoft uses the same KB number
	/// for all the anniversary updates we cannot install the KB as specified by Microsoft.
	/// So we are taking the anniversary updates as specified by Microsoft and converting them into something that we can install.
	/// </summary>
	internal partial class AnniversaryUpdatesConverter
	{
		#region Attributes

		/// <summary>
		/// Declared members are read only by the shown methods; _metadata, _eulaProvider and the
		/// EULA helpers feed the partial class's other half.
		/// </summary>
		private readonly IAgentLog _logger;

		/// <summary>
		/// Metadata provider used to construct metadata entries
		/// </summary>
		private readonly IAnniversaryUpdatesMetadataProvider _metadataProvider;

		private readonly IAnniversaryUpdatesPatternsMetadataProvider _patternMetadataProvider;

		private IAnniversaryUpdatesEulaProvider _eulaProvider;

		private readonly IOSWrapper _osWrapper;

		/// <summary>
		/// Cached metadata, lazily initialized
		/// </summary>
		private IEnumerable<AnniversaryUpdateMetadata> _metadata;

		private IEnumerable<AnniversaryUpdatePatternsMetadata> _auPatterns;

		#endregion Attributes

		#region Constructors

		/// <summary>
		/// Constructor for datasource construction injection
		/// </summary>
		/// <param name="logger">Instance of logger</param>
		/// <param name="metadataProvider">Metadata provider to fetch metadata with</param>
		public AnniversaryUpdatesConverter(IAgentLog logger,
			IAnniversaryUpdatesMetadataProvider metadataProvider,
			IAnniversaryUpdatesPatternsMetadataProvider patternMetadataProvider,
			IAnniversaryUpdatesEulaProvider eulaProvider,
			IOSWrapper osWrapper)
		{
			if (logger == null)
				throw new ArgumentNullException("logger");

			if (metadataProvider == null)
				throw new ArgumentNullException("metadataProvider");

			if (patternMetadataProvider == null)
				throw new ArgumentNullException("patternMetadataProvider");

			if (osWrapper == null)
				throw new ArgumentNullException("osWrapper");

			_logger = logger;
			_metadataProvider = metadataProvider;
			_patternMetadataProvider = patternMetadataProvider;
			_eulaProvider = eulaProvider;
			_osWrapper = osWrapper;
		}

		/// <summary>
		/// Constructor for pass through logger parameter
		/// </summary>
		/// <param name="logger">Instance of logger</param>
		public AnniversaryUpdatesConverter(IAgentLog logger)
			: this(logger, new AnniversaryUpdatesMetadataProvider(logger), new AnniversaryUpdatesPatternsMetadataProvider(logger), new AnniversaryUpdatesEulaProvider(logger), new OSWrapper(logger)) { }

		#endregion Constructors

		#region Methods

		/// <summary>
		/// This method converts anniversary updates into a zip that includes the updates downloaded from Microsoft
		/// </summary>
		/// <param name="patches">List of PatchMetadata</param>
		public void SearchAndConvertAnniversaryUpdates(ref SortedList<string, PatchMetadata> patches)
		{
			//convert AU updates
			foreach (var patchMetadata in patches.Values)
			{
				// Entries are changed in place, so the sorted list keeps the same keys and count;
				// non-anniversary entries pass through untouched.
				if (IsAnniversaryUpdate(patchMetadata))
				{
					ConvertAnniversaryUpdate(patchMetadata);
				}
			}
		}

		private void ConvertAnniversaryUpdate(PatchMetadata patchMetadata)
		{
			//converting information retrieved from WUA searcher into au update specific
			patchMetadata.Origin = Metadata.MetadataOrigin.AnniversaryUpdates;

			// When no metadata matches, the entry still keeps the AnniversaryUpdates origin but
			// retains its original file info and EULA.
			var auMetadata = GetAnniversaryUpdateMetadata(patchMetadata);
			if (auMetadata != null)
			{
				patchMetadata.IndexedFileInfo = auMetadata.IndexedFileInfo;
				patchMetadata.Eula = auMetadata.EulaText;
			}
		}

		/// <summary>
		/// Lazy load of metadata as it's required by this instance only
		/// </summary>
		private void EnsureAuPatternsInitialization()
		{
			// Loaded once per instance; a provider returning null makes every call fetch again.
			if (_auPatterns == null)
			{
				_auPatterns = _patternMetadataProvider.GetMetadata();
			}
		}

		private string ResolveEditionForESD()
		{
			var edition = _osWrapper.GetRegistryKey(
				Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"EditionID");

			// A missing or empty EditionID is treated as fatal rather than falling back to an
			// edition name.
			if (string.IsNullOrEmpty(edition))
				throw new ArgumentNullException("edition");

			//v1709 combines lp cabs with ESD files
			var combinedEditions = new[] { "starter", "home", "homebasic", "homepremium", "professional", "professionalstudent", "ultimate", "core", "coreconnected" };
			// Matching is case-insensitive because the registry value is lowered first; e.g.
			// "ProfessionalN" becomes "CombinedN", while "Enterprise" is returned unchanged with
			// its original casing.
			var combinedNEditions = new[] { "startern", "homen", "homebasicn", "homepremiumn", "professionaln", "professionalstudentn", "ultimaten", "coren", "coreconnectedn" };

			var ret = edition;
			if (combinedEditions.Contains(edition.ToLower()))
				ret = "Combined";
			else if (combinedNEditions.Contains(edition.ToLower()))
				ret = "CombinedN";
			return ret;
		}

		internal string ResolveLicenseTypeForEDS()
		{
			var pid = _osWrapper.GetRegistryKey(
				Registry.LocalMachine, @"System\Setup\PID", @"Pid");
			_logger.DebugFormat("AUConverter => ResolveLicenseTypeForEDS: {0}", pid);

			int productId = 0;
			// Parsing normalises values with leading zeros or surrounding spaces, e.g. "0270"
			// becomes "270", so they still match below; an unparsable value is compared as read.
			var validProductID = Int32.TryParse(pid, out productId);
			if (validProductID)
				pid = productId.ToString();
			switch (pid)
			{
				// Only these two values give "Volume"; anything else, including a missing key, is
				// treated as "Retail".
				case "270":
				case "640":
						return "Volume";
				default:
						return "Retail";
			}

		}

		private string ResolveReleaseId(PatchMetadata patchMetadata)
		{
			// Takes the digits right after the first lowercase "version " in the title, e.g. "...
			// version 1709" gives "1709"; with no match the result is an empty string.
			return Regex.Match(patchMetadata.Title, @"(?<=version )\d*").Value;
		}

		static bool IsGenericEula(AnniversaryUpdatesEula x)
		{
			// A EULA counts as generic only when all four fields contain "generic"; each field
			// must be non-null or this throws.
			return x.Edition.Contains("generic") &&
				x.LanguageCode.Contains("generic") &&
				x.LicenseType.Contains("generic") &&
				x.ReleaseId.Contains("generic");
		}

		/// <summary>
		/// True when the title matches one of the feature-update title patterns.
		/// </summary>
		internal bool IsAnniversaryUpdate(PatchMetadata patchMetadata)
		{
			EnsureAuPatternsInitialization();
			return _auPatterns.Any(x => Regex.IsMatch(patchMetadata.Title, x.TitlePattern, RegexOptions.IgnoreCase));
		}

		/// <summary>
		/// The package for this device: the title's release, the OS edition and licence type, the
		/// UI language and the architecture; its EULA is the one for the same release, edition,
		/// licence and language, else the generic one. Null when no package matches.
		/// </summary>
		internal AnniversaryUpdateMetadata GetAnniversaryUpdateMetadata(PatchMetadata patchMetadata)
		{
			if (_metadata == null)
			{
				_metadata = _metadataProvider.GetMetadata();
			}

			var releaseId = ResolveReleaseId(patchMetadata);
			var edition = ResolveEditionForESD();
			var licenseType = ResolveLicenseTypeForEDS();
			var languageCode = System.Globalization.CultureInfo.InstalledUICulture.Name;
			var architecture = Environment.Is64BitOperatingSystem ? "x64" : "x86";
			Func<string, string, bool> same = (a, b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

			var auMetadata = _metadata.FirstOrDefault(x => same(x.ReleaseId, releaseId) && same(x.Edition, edition)
				&& same(x.LicenseType, licenseType) && same(x.LanguageCode, languageCode) && same(x.Architecture, architecture));
			if (auMetadata == null)
			{
				_logger.WarnFormat("AUConverter => No package for [{0}]: release {1}, edition {2}, licence {3}, language {4}, {5}",
					patchMetadata.Title, releaseId, edition, licenseType, languageCode, architecture);
				return null;
			}

			var eulas = _eulaProvider.GetMetadata().ToList();
			var eula = eulas.FirstOrDefault(x => same(x.ReleaseId, releaseId) && same(x.Edition, edition)
				&& same(x.LicenseType, licenseType) && same(x.LanguageCode, languageCode)) ?? eulas.FirstOrDefault(IsGenericEula);
			auMetadata.EulaText = eula == null ? null : eula.EulaText;
			return auMetadata;
		}

		#endregion Methods
	}
}
