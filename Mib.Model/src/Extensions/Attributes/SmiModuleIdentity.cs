/*
 * Class, module or assembly attribute naming a module and its parent, with TypeId returning the
 * module's object id.
 */
using System;

namespace Mib.Model.Extensions.Attributes
{
    [AttributeUsage(AttributeTargets.Module | AttributeTargets.Assembly | AttributeTargets.Class)]
    public class SmiModuleIdentity : Attribute
    {
        public string Name { get; set; }

        public string ParentName { get; set; }

        public SmiModuleIdentity(string name, string parent,int objectId):this(name,parent)
        {
            _oid = objectId;
        }
        /// <summary>
        /// The initializer runs before either constructor body, so the two-argument form keeps
        /// 80000 and only the three-argument form overwrites it.
        /// </summary>
        public int _oid = 80000;
        public SmiModuleIdentity(string name, string parent)
        {
            Name = name;
            ParentName = parent;
        }

        public override object TypeId
        {
            get
            {
                return _oid;
            }
        }
    }
}
