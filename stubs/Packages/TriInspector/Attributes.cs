// Stand-in for TriInspector's attributes: inspector hints only, no effect at run time.
using System;

namespace TriInspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class RequiredAttribute : Attribute
    {
    }
}
