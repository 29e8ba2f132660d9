/*
 * Orders FileInfo objects by creation time, oldest first when ascending is true.
 */
using System.Collections.Generic;
using System.IO;
namespace dradaria.agent.framework.util
{
	public class FileInfoComparator : IComparer<System.IO.FileInfo>
	{
		private bool ascendingOrder = true;

		public FileInfoComparator(bool ascending)
		{
			ascendingOrder = ascending;
		}	
				
		public int Compare(FileInfo f1, FileInfo f2)
		{
			long result = f1.CreationTime.CompareTo(f2.CreationTime);
			if (ascendingOrder == true) {
				return (int)result;
			} else {
				// Negating DateTime.CompareTo's sign reverses the order to newest first.
				return -(int)result;
			}
		}
	}
}
