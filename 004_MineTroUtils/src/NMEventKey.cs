using System;

namespace MineTro.Utils
{
    /// <summary>
    /// Identifies a routed event registered with ElementBase.RegisterEvent.
    /// </summary>
    public sealed class NMEventKey
    {
        internal readonly string Name;
        internal readonly Type OwnerType;
        internal readonly Type HandlerType;

        internal NMEventKey(string name, Type ownerType, Type handlerType)
        {
            Name = name;
            OwnerType = ownerType;
            HandlerType = handlerType;
        }

        public override string ToString()
        {
            return OwnerType == null ? Name : OwnerType.Name + "." + Name;
        }
    }
}
