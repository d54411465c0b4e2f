// Stand-in for the MethodBoundaryAspect.Fody attribute base types (not served here). Nothing weaves
// them into the methods they decorate, so these hooks are never called.
using System;
using System.Reflection;

namespace MethodBoundaryAspect.Fody.Attributes
{
    public enum FlowBehavior { Default, Continue, RethrowException, Return }

    public class MethodExecutionArgs
    {
        public MethodBase Method { get; set; }
        public Exception Exception { get; set; }
        public FlowBehavior FlowBehavior { get; set; }
        public object ReturnValue { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Property)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs args) { }
        public virtual void OnExit(MethodExecutionArgs args) { }
        public virtual void OnException(MethodExecutionArgs args) { }
    }
}
