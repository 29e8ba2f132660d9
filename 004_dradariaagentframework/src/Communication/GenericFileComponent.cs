/*
 * Holds one entry of the generic-files catalog (type, id, architecture, version, size, checksum,
 * file name, OS and condition filters) plus a FileDescription built from those values.
 */
using dradaria.agent.framework.Communication.DataStructures;
using System;
namespace dradaria.agent.framework.Communication
{
	public class GenericFileComponent
	{
		public System.Version ComponentVersion
		{
			get;
			set;
		}
		public string GenericFileType
		{
			get;
			set;
		}
		public string Architecture
		{
			get;
			set;
		}
		public FileDescription FileInfo
		{
			get;
			set;
		}
		public string FileType
		{
			get;
			set;
		}
		public string FileId
		{
			get;
			set;
		}
		public string GenericFileVersion
		{
			get;
			set;
		}
		public string ResourcePath
		{
			get;
			set;
		}
		public string Checksum
		{
			get;
			set;
		}
		public long Size
		{
			get;
			set;
		}
		public string FileName
		{
			get;
			set;
		}
		public bool IsUrl
		{
			get;
			set;
		}
		public string Condition
		{
			get;
			set;
		}
		public string SupportedOS
		{
			get;
			set;
		}
		public GenericFileComponent()
		{
			this.IsUrl = false;
			this.FileName = null;
			this.Size = 0L;
			this.Checksum = null;
			this.ResourcePath = null;
			this.GenericFileVersion = null;
			this.FileId = null;
			this.FileType = null;
			this.SupportedOS = null;
		}
		/// <summary>
		/// Copies the current FileName, Checksum, Size and GenericFileVersion into a new
		/// FileDescription, so call it only once those are final; later changes to them do not
		/// reach FileInfo.
		/// </summary>
		public void SetFileDescription(bool verifySizeAndChecksum)
		{
			FileDescription value;
			value = new FileDescription(this.FileName)
			{
				Checksum = this.Checksum,
				Size = this.Size,
				Version = this.GenericFileVersion,
				VerifySizeAndChecksum = verifySizeAndChecksum
			};
			this.FileInfo = value;
		}
	}
}
