// Stand-in for the policy engine's activity library (outside this tree): only the members AutomationManager.Workflow calls.
using System.Activities;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PolicyExecutor
{
    /// <summary>
    /// A policy step. The moniker is its unique id in the designer model.
    /// </summary>
    public abstract class ScriptActivity : NativeActivity
    {
        public string Moniker { get; set; }

        public string TypeName { get; set; }

        public bool m_bTextLinkChange { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
        }
    }

    public class SequenceActivity : NativeActivity
    {
        public Collection<Variable> Variables { get; } = new Collection<Variable>();

        public Collection<Activity> Activities { get; } = new Collection<Activity>();

        protected override void Execute(NativeActivityContext context)
        {
        }
    }

    public class PolicySequence : SequenceActivity
    {
    }

    public class CaseSequenceActivity : SequenceActivity
    {
    }

    public class InArg
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ArgType { get; set; }
        public string DisplayArg { get; set; }
        public string ItemProp { get; set; }
        public Argument Arg { get; set; }
        public Argument Item { get; set; }
    }

    public class OutArg
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ArgType { get; set; }
        public OutArgument Arg { get; set; }
    }

    public class RunPolicy : ScriptActivity
    {
        public Dictionary<string, InArg> InArgs { get; set; } = new Dictionary<string, InArg>();
        public Dictionary<string, OutArg> OutArgs { get; set; } = new Dictionary<string, OutArg>();
    }

    public class RunScript : ScriptActivity
    {
        public Dictionary<string, InArg> InArgs { get; set; } = new Dictionary<string, InArg>();
        public Dictionary<string, OutArg> OutArgs { get; set; } = new Dictionary<string, OutArg>();
    }

    public class RunPowerShellScript : ScriptActivity
    {
        public Dictionary<string, InArg> InArgs { get; set; } = new Dictionary<string, InArg>();
        public Dictionary<string, OutArg> OutArgs { get; set; } = new Dictionary<string, OutArg>();
    }

    public class IfObject : ScriptActivity
    {
        public SequenceActivity IfOption { get; set; }
    }

    public class IfElse : ScriptActivity
    {
        public SequenceActivity IfOption { get; set; }
        public SequenceActivity ElseOption { get; set; }
    }

    public class ForEachLoop : ScriptActivity
    {
        public InArgument<object> CollectionName { get; set; }
        public OutArgument<object> ItemValue { get; set; }
        public SequenceActivity Each { get; set; }
    }

    public class SwitchObject : ScriptActivity
    {
        public CaseSequenceActivity CaseSequence { get; set; }
        public SequenceActivity DefaultOption { get; set; }
    }

    public class CaseObject : ScriptActivity
    {
        public SequenceActivity ThenOption { get; set; }
    }

    /// <summary>
    /// A literal of any type, typed as object for arguments stored as object.
    /// </summary>
    public class ObjectLiteral : CodeActivity<object>
    {
        public object Value { get; set; }

        protected override object Execute(CodeActivityContext context)
        {
            return Value;
        }
    }
}
