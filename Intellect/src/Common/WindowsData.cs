/*
 * Wrapper that gives the saved JSON a single top-level WindowsMap property.
 */
using System.Collections.Generic;

namespace Intellect.Common
{
	public class WindowsData
	{
		public Dictionary<string, List<StoredWindow>> WindowsMap { get; set; }
	}
}
