/*
 * Abstract base giving each object an integer ObjectId and a settable Parent link.
 */
using Mib.Model.Extensions.Attributes;

namespace Mib.Model.Base
{
	public abstract class ObjectIdentifier
	{
		[SmiObjectId]
		public abstract int ObjectId { get; }

		[SmiParent]
		public virtual ObjectIdentifier Parent { get; set; }
	}
}
