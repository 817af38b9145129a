/*
 * Abstract object type that re-declares Parent and ObjectId with their Smi attributes, leaving
 * ObjectId for subclasses.
 */
using Mib.Model.Extensions.Attributes;

namespace Mib.Model.Base
{
	public abstract class ObjectType : ObjectIdentifier
	{
		[SmiParent]
		public override ObjectIdentifier Parent { get; set; }

		[SmiObjectId]
		public abstract override int ObjectId { get; }
	}
}
