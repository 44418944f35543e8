using System;

namespace Remoting
{
    /// <summary>
    /// Marks a type as a remoted contract of the given version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Struct)]
    public class ContractAttribute : Attribute
    {
        public ContractAttribute(int version) { Version = version; }

        public int Version { get; }
    }

    /// <summary>
    /// The number is the member's field identity on the wire.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    public class MemberAttribute : Attribute
    {
        public MemberAttribute(int id) { ID = id; }

        public int ID { get; }
    }

    public enum ConstructType
    {
        Singleton,
        PerCall
    }

    /// <summary>
    /// Says how the remoting host constructs the class for its callers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConstructClassAttribute : Attribute
    {
        public ConstructClassAttribute(ConstructType type) { Type = type; }

        public ConstructType Type { get; }
    }
}
