/*
 * Serializable pair of FileDescription values, one for a full signature file and one for an
 * incremental one; either stays null until assigned, since nothing sets them on construction.
 */
using System;

namespace dradaria.agent.framework.Communication.DataStructures
{
	[Serializable()]
	public class SignatureFileDescription
	{
		private FileDescription fullSignatureFileDescription;
		private FileDescription incrementalSignatureFileDescription;

		public FileDescription IncrementalSignatureFileDescription
		{
			get { return incrementalSignatureFileDescription; }
			set { incrementalSignatureFileDescription = value; }
		}

		public FileDescription FullSignatureFileDescription
		{
			get { return fullSignatureFileDescription; }
			set { fullSignatureFileDescription = value; }
		}
	}
}
