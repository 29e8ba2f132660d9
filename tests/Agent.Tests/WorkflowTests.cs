using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AutomationManager.Workflow;
using AutomationManager.Workflow.Utilities;
using Xunit;

namespace Agent.Tests
{
    // 001 reads and writes policies through System.Activities and the WPF designer model, which
    // Mono lacks. These tests build description trees by hand (internal members, reachable through
    // InternalsVisibleTo) and run the rules that need neither.
    public class WorkflowTests
    {
        private class Ping { }

        /// <summary>Records the edits the consistency rules ask for and applies them to the description.</summary>
        private class RecordingEditor : IPolicyEditor
        {
            public readonly List<string> Calls = new List<string>();
            public bool ClearsOnClean = true;
            public void Delete(VariableDescription variable)
            {
                Calls.Add("Delete " + variable.Name);
                variable.Parent.Variables = variable.Parent.Variables.Except(new[] { variable }).ToList();
            }
            public VariableDescription AddVariable(SequenceDescription parentSequence, string varName, Type varType, object defaultValue)
            {
                Calls.Add("AddVariable " + varName);
                var variable = new VariableDescription(varName, varType, defaultValue, parentSequence);
                parentSequence.Variables = parentSequence.Variables.Concat(new[] { variable }).ToList();
                return variable;
            }
            public void SetOutputArgumentToReference(OutArgumentDescription outArg, VariableDescription variable)
            {
                Calls.Add("SetReference " + outArg.Name + "=" + variable.Name);
                outArg.ReferenceValue = variable.Name;
            }
            public void CleanValue(InArgumentDescription inArgument)
            {
                Calls.Add("Clean " + inArgument.Parent.Moniker + "." + inArgument.Name);
                if (ClearsOnClean)
                    inArgument.Value = new InArgumentValue();
            }
            public void Update(InArgumentDescription arg) { Calls.Add("Update " + arg.Name); }
            // Not asked for by the rules under test.
            public OutArgumentDescription AddStartVariable(string n, string d, Type t, object v, GlobalActivityType g) { throw new NotSupportedException(); }
            public void LinkArguments(OutArgumentDescription s, InArgumentDescription t, string p) { throw new NotSupportedException(); }
            public void SetDisplayValue(InArgumentDescription a, string v) { throw new NotSupportedException(); }
            public void SetLiteralValue(InArgumentDescription a, string v) { throw new NotSupportedException(); }
            public void Edit(OutArgumentDescription a, string n, string d, object v) { throw new NotSupportedException(); }
        }

        private static OutArgumentDescription Out(string name, string reference, Type type, bool innerScope = false, object defaultValue = null, params ComplexObjectPropertyDescription[] properties)
        {
            return new OutArgumentDescription
            {
                Name = name, DisplayName = name, ReferenceValue = reference, Type = type, IsInnerScopeArgument = innerScope,
                DefaultValue = defaultValue, ComplexObjectProperties = properties.Length == 0 ? null : properties
            };
        }

        private static ActivityDescription Act(string moniker, InArgumentDescription[] ins, OutArgumentDescription[] outs, params SequenceDescription[] subSequences)
        {
            var activity = new ActivityDescription
            {
                Moniker = moniker, DisplayName = moniker, Type = typeof(Ping), IsGlobal = moniker == "GlobalVariable",
                InArguments = ins ?? new InArgumentDescription[0], OutArguments = outs ?? new OutArgumentDescription[0], SubSequences = subSequences
            };
            foreach (var a in activity.InArguments) a.Parent = activity;
            foreach (var a in activity.OutArguments) a.Parent = activity;
            foreach (var s in subSequences) s.Parent = activity;
            return activity;
        }

        private static SequenceDescription Seq(ActivityDescription[] activities, params string[] variables)
        {
            var sequence = new SequenceDescription { Activities = activities };
            sequence.Variables = variables.Select(v => new VariableDescription(v, typeof(string), null, sequence)).ToList();
            foreach (var a in activities) a.ParentSequence = sequence;
            return sequence;
        }

        private static PolicyDescription Policy(SequenceDescription root, IPolicyEditor editor = null)
        {
            var policy = new PolicyDescription { Sequence = root, NamingScheme = new PolicyNamingScheme(), Editor = editor };
            foreach (var a in policy.Find<ActivityDescription>()) a.Policy = policy;
            return policy;
        }

        private static InArgumentDescription Ref(string name, string expression, string property = null)
        {
            return new MultitypedInArgumentDescription
            {
                Name = name, Types = new[] { typeof(string), typeof(object) }, SourceValuePropertyName = property,
                Value = new InArgumentValue(InArgumentExpressionType.Reference, expression)
            };
        }

        // Global G, A, Loop { B1, B2 (Target) }, C. The loop's ItemValue is inner-scope.
        private static PolicyDescription LoopPolicy(InArgumentDescription target, IPolicyEditor editor = null)
        {
            var idProperty = new ComplexObjectPropertyDescription { Name = "Id", Type = typeof(int) };
            var nameProperty = new ComplexObjectPropertyDescription { Name = "Name", Type = typeof(string) };
            var literal = new SimpleInArgumentDescription { Name = "Text", Type = typeof(string), Value = new InArgumentValue(InArgumentExpressionType.Literal, "Unknown") };
            var body = Seq(new[]
            {
                Act("B1", new[] { literal }, new[] { Out("Result", "B1_Result", typeof(string)) }),
                Act("B2", new[] { target }, new[] { Out("Result", "B2_Result", typeof(string)) }),
            });
            return Policy(Seq(new[]
            {
                Act("GlobalVariable", null, new[] { Out("Threshold", "Threshold", typeof(string)) }),
                Act("A", null, new[] { Out("Result", "A_Result", typeof(string), false, null, idProperty, nameProperty) }),
                Act("Loop", null, new[] { Out("ItemValue", "Loop_Item", typeof(object), true), Out("Count", "Loop_Count", typeof(string)) }, body),
                Act("C", null, new[] { Out("Result", "C_Result", typeof(string)) }),
            }, "Threshold", "A_Result", "Loop_Item", "Loop_Count", "B1_Result", "C_Result"), editor);
        }

        [Theory]
        [InlineData(new string[0], "Ping_ExitCode")]
        [InlineData(new[] { "Ping_ExitCode" }, "Ping_ExitCode_1")]
        [InlineData(new[] { "Ping_ExitCode", "Ping_ExitCode_1" }, "Ping_ExitCode_2")]
        public void VariableName_IsTypeAndArgumentWithFirstFreeSuffixAcrossThePolicy(string[] existing, string expected)
        {
            var arg = Out("Exit Code", null, typeof(string));
            // The taken names live in a nested sequence: the check spans the whole policy.
            var nested = Seq(new ActivityDescription[0], existing);
            var policy = Policy(Seq(new[] { Act("P", null, new[] { arg }), Act("If", null, null, nested) }));

            Assert.Equal(expected, policy.NamingScheme.GetNameForVariable(policy, arg));
        }

        [Fact]
        public void VariableName_OfGlobalActivityIsTheArgumentName()
        {
            var arg = Out("Limit", null, typeof(string));
            var policy = Policy(Seq(new[] { Act("GlobalVariable", null, new[] { arg }) }, "Limit"));

            Assert.Equal("Limit", policy.NamingScheme.GetNameForVariable(policy, arg));
        }

        [Theory]
        [InlineData(GlobalActivityType.GlobalVariables, "GlobalVariable", "Global Variables")]
        [InlineData(GlobalActivityType.InputParameters, "InputParameter", "Input Parameters")]
        [InlineData(GlobalActivityType.OutputParameters, "OutputObject", "Output Parameters")]
        public void GlobalActivities_HaveFixedMonikers(GlobalActivityType type, string moniker, string displayName)
        {
            var info = new PolicyNamingScheme().GetNamingInfoForGlobalActivity(type);

            Assert.Equal(moniker, info.Moniker);
            Assert.Equal(displayName, info.DispalyName);
        }

        [Fact]
        public void GlobalActivities_UnknownTypeIsRejected()
        {
            Assert.Throws<NotSupportedException>(() => new PolicyNamingScheme().GetNamingInfoForGlobalActivity((GlobalActivityType)99));
        }

        [Fact]
        public void TypeLiterals_MapBothWays()
        {
            Assert.Equal(typeof(DateTime), "Date".GetTypeByLiteral());
            Assert.Equal("date", typeof(DateTime).GetLiteralByType());
            Assert.Equal(typeof(PolicyExecutor.Password), "password".GetTypeByLiteral());
        }

        [Fact]
        public void TypeLiterals_UnknownLiteralOrTypeThrows()
        {
            Assert.Throws<KeyNotFoundException>(() => "NUMBER".GetTypeByLiteral());
            Assert.Throws<InvalidOperationException>(() => typeof(int).GetLiteralByType());
        }

        [Theory]
        [InlineData(typeof(int), "12", true)]
        [InlineData(typeof(int), "twelve", false)]
        [InlineData(typeof(int), 12.5, false)]
        [InlineData(typeof(int), null, false)]
        [InlineData(typeof(string), null, true)]
        public void Converter_ValueIsValidOnlyIfConversionSucceeds(Type type, object value, bool expected)
        {
            Assert.Equal(expected, TypeDescriptor.GetConverter(type).IsValidWithCurrentCulture(value));
        }

        private class Base { public object Value { get; set; } public int Count { get; set; } }
        private class Derived : Base { public new string Value { get; set; } }

        [Fact]
        public void Properties_HiddenBasePropertyIsDropped()
        {
            var values = typeof(Derived).GetPropertiesOfType<object>().Where(p => p.Name == "Value").ToList();

            Assert.Equal(typeof(string), Assert.Single(values).PropertyType);
            Assert.Throws<InvalidOperationException>(() => typeof(Derived).GetAccesibleProperty("Missing"));
        }

        [Theory]
        [InlineData("Count", "5")]
        [InlineData("Missing", null)]
        [InlineData("Value", null)]
        public void Properties_ValueOrDefaultGivesTextOrDefault(string property, string expected)
        {
            Assert.Equal(expected, typeof(Base).GetPropertyValueOrDefault<string>(new Derived { Count = 5 }, property));
        }

        [Fact]
        public void Find_LocatesNestedActivityAndLinkSource()
        {
            var target = Ref("Target", "Loop_Item");
            var policy = LoopPolicy(target);

            Assert.Same(target.Parent, policy.FindByMoniker("B2"));
            Assert.Null(policy.FindByMoniker("Nothing"));
            Assert.Equal("ItemValue", policy.FindLinkSource(target).Name);
            // A literal with the same text is not a link.
            Assert.Null(policy.FindLinkSource(policy.Find<InArgumentDescription>(a => a.Name == "Text").Single()));
        }

        [Fact]
        public void Scope_IsEarlierOutputsAndEnclosingInnerScopeOutputs_OuterFirst()
        {
            var policy = LoopPolicy(Ref("Target", "A_Result"));

            var scope = policy.GetScopeArguments(policy.FindByMoniker("B2")).Select(a => a.ReferenceValue);

            Assert.Equal(new[] { "Threshold", "A_Result", "Loop_Item", "B1_Result" }, scope);
        }

        [Fact]
        public void Scope_OfActivityOutsideSequencesIsEveryRootOutput()
        {
            var policy = LoopPolicy(Ref("Target", "A_Result"));

            var scope = policy.GetScopeArguments(Act("Detached", null, null)).Select(a => a.ReferenceValue);

            Assert.Equal(new[] { "Threshold", "A_Result", "Loop_Count", "C_Result" }, scope);
        }

        [Fact]
        public void Variables_OrphanDeletedAndMissingOneCreatedAndReferenced()
        {
            var editor = new RecordingEditor();
            var root = Seq(new[] { Act("P", null, new[] { Out("Result", "Keep", typeof(string)), Out("Exit Code", null, typeof(string)) }) }, "Keep", "Old");
            var policy = Policy(root, editor);

            new PolicyConsistencyMaintainer().EnsureVariablesConsistency(policy);

            Assert.Equal(new[] { "Delete Old", "AddVariable Ping_ExitCode", "SetReference Exit Code=Ping_ExitCode" }, editor.Calls);
            Assert.Equal(new[] { "Keep", "Ping_ExitCode" }, root.Variables.Select(v => v.Name));
        }

        [Theory]
        [InlineData("GlobalVariable", "1", "2", true)]
        [InlineData("GlobalVariable", null, null, false)]
        [InlineData("P", "1", "2", false)]
        public void Variables_GlobalVariableWithOtherDefaultCountsAsOrphan(string moniker, string variableDefault, string argumentDefault, bool deleted)
        {
            var editor = new RecordingEditor();
            var root = Seq(new[] { Act(moniker, null, new[] { Out("Limit", "Limit", typeof(string), false, argumentDefault) }) });
            root.Variables = new[] { new VariableDescription("Limit", typeof(string), variableDefault, root) };

            new PolicyConsistencyMaintainer().EnsureVariablesConsistency(Policy(root, editor));

            Assert.Equal(deleted, editor.Calls.Contains("Delete Limit"));
        }

        [Theory]
        [InlineData("A_Result", null, true)]      // earlier sibling of the enclosing loop
        [InlineData("Loop_Item", null, true)]     // the loop's inner-scope item
        [InlineData("A_Result", "Name", true)]    // a string property of the source
        [InlineData("C_Result", null, false)]     // later sibling: out of scope
        [InlineData("Loop_Count", null, false)]   // the enclosing loop's own plain output
        [InlineData("Unknown", null, false)]      // no such variable
        [InlineData("A_Result", "Size", false)]   // the source has no such property
        [InlineData("Threshold", "Name", false)]  // the source has no properties at all
        [InlineData("A_Result", "Id", false)]     // int property: not a supported type
        public void Links_OutOfScopeMissingOrWronglyTypedAreCleared(string expression, string property, bool kept)
        {
            var editor = new RecordingEditor();
            var target = Ref("Target", expression, property);

            new PolicyConsistencyMaintainer().EnsureLinksConsistency(LoopPolicy(target, editor));

            Assert.Equal(kept ? new string[0] : new[] { "Clean B2.Target" }, editor.Calls);
            Assert.Equal(kept, target.Value.IsReference);
        }

        [Fact]
        public void Links_CleanUpThatNeverSettlesStopsWithError()
        {
            var editor = new RecordingEditor { ClearsOnClean = false };

            Assert.Throws<InvalidOperationException>(() => new PolicyConsistencyMaintainer().EnsureLinksConsistency(LoopPolicy(Ref("Target", "C_Result"), editor)));
            Assert.Equal(1001, editor.Calls.Count);
        }

        [Fact]
        public void SameTypeArguments_AreWrittenAgain()
        {
            var editor = new RecordingEditor();
            var sameType = new SameTypeInArgumentDescription { Name = "Right", PrimaryArgumentName = "Target" };
            var policy = LoopPolicy(Ref("Target", "A_Result"), editor);
            policy.FindByMoniker("B2").InArguments = new[] { policy.FindByMoniker("B2").InArguments.Single(), sameType };

            new PolicyConsistencyMaintainer().EnsureSameTypeInArgumentsConsistency(policy);

            Assert.Equal(new[] { "Update Right" }, editor.Calls);
        }
    }
}
