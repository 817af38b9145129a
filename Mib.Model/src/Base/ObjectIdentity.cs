/*
 * Object identity whose ObjectId is read from the SmiObjectIdentity attribute on the concrete
 * type.
 */
using System.Linq;
using Mib.Model.Enums;
using Mib.Model.Extensions.Attributes;

namespace Mib.Model.Base
{
	[SmiObjectIdentity("ObjTest", 1, Status.Current)]
	public abstract class ObjectIdentity : ObjectIdentifier
	{
		public override int ObjectId
		{
			get
			{
				// The lookup skips inherited attributes, so each concrete subclass needs its own
				// SmiObjectIdentity or First throws.
				var identity = (SmiObjectIdentity)GetType().GetCustomAttributes(typeof(SmiObjectIdentity), false).First();
				return (int)identity.TypeId;
			}
		}

		public override ObjectIdentifier Parent { get; set; }
	}
}
