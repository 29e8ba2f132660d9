using System;
using System.Collections.Generic;
using System.Linq;
using dradaria.agent.framework.util;

namespace dradaria.agent.framework.PatchManagement.Objects
{
	/// <summary>
	/// WSUS product descriptor
	/// </summary>
	public class WSUSProduct
	{
		/// <summary>
		/// Kind of architecture the WSUS product can target - x86, x64 or both
		/// </summary>
		public enum OSArchitecture
		{
			/// <summary>
			/// x86
			/// </summary>
			x86,
			/// <summary>
			/// x64
			/// </summary>
			x64,
			/// <summary>
			/// Both
			/// </summary>
			Both
		}

		/// <summary>
		/// Construct the instance with given values
		/// </summary>
		/// <param name="osVersion">Supported OS version</param>
		/// <param name="architecture">Supported OS architecture</param>
		/// <param name="isServerVersion">Is the OS a server version or workstation one?</param>
		/// <param name="productGuid">WSUS product guid</param>
		/// <param name="description">Short human readable description of the product</param>
		/// <param name="parent">Parent product's metadata reference</param>
		public WSUSProduct(NormalizedVersion osVersion, OSArchitecture architecture, bool isServerVersion, Guid productGuid, string description, ProductMetadata parent)
		{
			this.OSVersion = osVersion;
			this.Architecture = architecture;
			this.IsServerVersion = isServerVersion;
			this.ProductGuid = productGuid;
			this.Description = description;
			this.Parent = parent;
		}

		/// <summary>
		/// Supported OS architecture - x86, x64 or both
		/// </summary>
		public OSArchitecture Architecture { get; private set; }

		/// <summary>
		/// Supported OS version
		/// </summary>
		public NormalizedVersion OSVersion { get; private set; }

		/// <summary>
		/// WSUS product guid
		/// </summary>
		public Guid ProductGuid { get; private set; }

		/// <summary>
		/// Is the OS a server version or workstation one?
		/// </summary>
		public bool IsServerVersion { get; private set; }

		/// <summary>
		/// Human readable description
		/// </summary>
		public string Description { get; private set; }

		/// <summary>
		/// Reference to the parent item
		/// </summary>
		public ProductMetadata Parent { get; private set; }
	}

	/// <summary>
	/// Lookup class for the supported WSUS products as found in http://technet.microsoft.com/en-us/library/dd939924.aspx
	/// </summary>
	public partial class WSUSProductsLookup
	{
		private static readonly List<WSUSProduct> _list;

		static WSUSProductsLookup()
		{
			// Every product shares this Microsoft > Windows parent chain.
			ProductMetadata rootParent = new ProductMetadata { Parent = null, Name = "Microsoft", Id = "56309036-4c77-4dd9-951a-99ee9c246a94" };
			ProductMetadata parent = new ProductMetadata { Parent = rootParent, Name = "Windows", Id = "6964aab4-c5b5-43bd-a17d-ffb4346a8e1d" };

			_list = new List<WSUSProduct>();
			// Order matters only where lookups pick the first match; rows sharing a version differ
			// by server flag or architecture.
			AddItem("5.1", WSUSProduct.OSArchitecture.x86, false, "558f4bc3-4827-49e1-accf-ea79fd72d4c9", "Windows XP", parent);
			// 5.2 is shared by XP x64 and Server 2003, so the server flag and architecture are
			// needed to tell them apart.
			AddItem("5.2", WSUSProduct.OSArchitecture.x64, false, "4cb6ebd5-e38a-4826-9f76-1416a6f563b0", "Windows XP 64-Bit Edition", parent);
			AddItem("5.2", WSUSProduct.OSArchitecture.Both, true, "dbf57a08-0d5a-46ff-b30c-7715eb9498e9", "Windows Server 2003", parent);
			AddItem("6.0", WSUSProduct.OSArchitecture.Both, false, "26997d30-08ce-4f25-b2de-699c36a8033a", "Windows Vista", parent);
			AddItem("6.0", WSUSProduct.OSArchitecture.Both, true, "ba0ae9cc-5f01-40b4-ac3f-50192b5d6aaf", "Windows Server 2008", parent);
			AddItem("6.1", WSUSProduct.OSArchitecture.Both, true, "fdfe8200-9d98-44ba-a12a-772282bf60ef", "Windows Server 2008 R2", parent);
			AddItem("6.1", WSUSProduct.OSArchitecture.Both, false, "bfe5b177-a086-47a0-b102-097e4fa1f807", "Windows 7", parent);
			AddItem("6.2", WSUSProduct.OSArchitecture.Both, true, "a105a108-7c9b-4518-bbbe-73f0fe30012b", "Windows Server 2012", parent);
			AddItem("6.2", WSUSProduct.OSArchitecture.Both, false, "2ee2ad83-828c-4405-9479-544d767993fc", "Windows 8", parent);
			AddItem("6.3", WSUSProduct.OSArchitecture.Both, true, "d31bd4c3-d872-41c9-a2e7-231f372588cb", "Windows Server 2012 R2", parent);
			AddItem("6.3", WSUSProduct.OSArchitecture.Both, false, "6407468e-edc7-4ecd-8c32-521f64cee65e", "Windows 8.1", parent);
			// On version 10.0, every server maps to this single entry, as no build number is
			// compared.
			AddItem("10.0", WSUSProduct.OSArchitecture.Both, true, "569e8e8f-c6cd-42c8-92a3-efbb20a0f6f5", "Windows Server 2016 Technical Preview", parent);
			AddItem("10.0", WSUSProduct.OSArchitecture.Both, false, "a3c2375d-0c8a-42f9-bce0-28333e198407", "Windows 10", parent);
		}

		/// <summary>
		/// Retrieve product id from guid
		/// </summary>
		/// <param name="osVersion">OS version</param>
		/// <param name="architecture">OS architecture</param>
		/// <param name="isServerPlatform">Is server platform?</param>
		/// <returns>Product guid</returns>
		public static Guid? GetProductId(NormalizedVersion osVersion, string architecture, bool isServerPlatform)
		{
			WSUSProduct.OSArchitecture osArchitecture;
			// Matching is case-sensitive; e.g. "X64" or "amd64" falls through to Both.
			switch (architecture)
			{
				case "x86":
					osArchitecture = WSUSProduct.OSArchitecture.x86;
					break;
				case "x64":
					osArchitecture = WSUSProduct.OSArchitecture.x64;
					break;
				default:
					osArchitecture = WSUSProduct.OSArchitecture.Both;
					break;
			}

			return GetProductId(osVersion, osArchitecture, isServerPlatform);
		}

		/// <summary>
		/// Retrieve the product id of the device running the agent
		/// </summary>
		/// <returns></returns>
		public static Guid? GetDeviceProductId()
		{
			// The OS version is cut to two parts, e.g. 6.3.9600 becomes 6.3, to match the table
			// keys.
			NormalizedVersion osVersion = new NormalizedVersion(Utility.GetOSVersion(), 2);
			// Only x86 or x64 is produced here, never Both; matching against Both entries depends
			// on the overload being called.
			var osArchitecture = Environment.Is64BitOperatingSystem ? WSUSProduct.OSArchitecture.x64 : WSUSProduct.OSArchitecture.x86;
			bool isServerPlatform = Utility.IsServerPlatform();
			return GetProductId(osVersion, osArchitecture, isServerPlatform);
		}

		private static void AddItem(string osVersion, WSUSProduct.OSArchitecture architecture, bool isServerVersion, string productId, String description, ProductMetadata parentProductMetadata)
		{
			// Guid.Parse throws on a malformed id, which would make the static constructor fail
			// and the type unusable.
			Guid productGuid = Guid.Parse(productId);
			NormalizedVersion version = new NormalizedVersion(osVersion);
			WSUSProduct item = new WSUSProduct(version, architecture, isServerVersion, productGuid, description, parentProductMetadata);
			AddItem(item);
		}

		/// <summary>
		/// The first product of the OS version and platform kind whose architecture is the given
		/// one or Both (any when Both is asked for); null when none is.
		/// </summary>
		public static Guid? GetProductId(NormalizedVersion osVersion, WSUSProduct.OSArchitecture architecture, bool isServerPlatform)
		{
			WSUSProduct product = _list.FirstOrDefault(x => x.OSVersion == osVersion && x.IsServerVersion == isServerPlatform
				&& (x.Architecture == architecture || x.Architecture == WSUSProduct.OSArchitecture.Both || architecture == WSUSProduct.OSArchitecture.Both));
			return product == null ? (Guid?)null : product.ProductGuid;
		}

		private static void AddItem(WSUSProduct item)
		{
			_list.Add(item);
		}
	}
}
