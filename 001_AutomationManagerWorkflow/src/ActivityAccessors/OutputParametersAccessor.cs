/*
 * Translates between the stored form of a workflow and editable activity descriptions.
 * OutputParametersAccessor turns an output-parameter dictionary plus link tuples into one global
 * activity whose in-arguments are the parameters, and writes edits back into both stores.
 * DynamicArgumentsActivityAccessor reads and writes arguments held in InArgs and OutArgs
 * dictionaries, and hands declared OutArgument properties to the base accessor. Link tuples hold
 * (source "moniker.argument", target moniker, empty string, target parameter name).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Activities;
using System.Activities.Expressions;
using System.Activities.Presentation.Model;
using System.Reflection;
using Microsoft.VisualBasic.Activities;
using AutomationManager.Workflow.Utilities;

namespace AutomationManager.Workflow.ActivityAccessors
{
	public class OutputParametersAccessor : IActivityAccessor
	{
		/// <summary>
		/// Builds a fresh PolicyNamingScheme on each call and returns the moniker it assigns to the
		/// given global activity kind.
		/// </summary>
		private static string GetMoniker(GlobalActivityType globalActivityType)
		{
			PolicyNamingScheme namingScheme = new PolicyNamingScheme();
			return namingScheme.GetNamingInfoForGlobalActivity(globalActivityType).Moniker;
		}

		/// <summary>
		/// Expects a link string of the form moniker.argument, and reads only the first two
		/// dot-separated parts. A link from global variables or output parameters becomes the bare
		/// argument name. A link to a known activity argument becomes that argument's
		/// ReferenceValue. Anything unresolved comes back unchanged.
		/// </summary>
		private string ConvertOutputLinkToProperExpression(PolicyDescription policy, string outputLinkStr)
		{
			string[] components = outputLinkStr.Split(new char[] { '.' });

			string sourceObjectName = components[0];

			string sourcePropertyName = components[1];

			IEnumerable<string> globalActivityMonikers = new[] { GlobalActivityType.GlobalVariables, GlobalActivityType.OutputParameters }.Select(GetMoniker);

			if (globalActivityMonikers.Contains(sourceObjectName))
			{
				return sourcePropertyName;
			}

			ActivityDescription linkSourceActivity = policy.FindByMoniker(sourceObjectName);

			if (linkSourceActivity == null)
			{
				return outputLinkStr;
			}

			OutArgumentDescription linkSourceArg = linkSourceActivity.OutArguments.FirstOrDefault(a => a.Name == sourcePropertyName);

			if (linkSourceArg == null)
			{
				return outputLinkStr;
			}
			return linkSourceArg.ReferenceValue;
		}

		/// <summary>
		/// Returns null when no link targets this parameter, so ToInArgumentDescription falls back
		/// to a literal. Otherwise the source (Item1) of the first matching link is converted.
		/// </summary>
		private string GetLinkExpression(string parameterName, PolicyDescription policy, PolicyExecutor.LinkManager linkManager)
		{
			string outputParameterMoniker = GetMoniker(GlobalActivityType.OutputParameters);
			Tuple<string, string, string, string> link = linkManager.Get(outputParameterMoniker).FirstOrDefault(l=> l.Item4 == parameterName);

			if (link == null)
			{
				return null;
			}

			string rawSourceExpression = link.Item1;

			return ConvertOutputLinkToProperExpression(policy, rawSourceExpression);
		}
		/// <summary>
		/// The dictionary value holds display name, type literal and stored value, in that order; a
		/// null stored value becomes an empty DisplayValue.
		/// </summary>
		private InArgumentDescription ToInArgumentDescription(KeyValuePair<string, Tuple<string, string, Object>> outputParameter, PolicyExecutor.LinkManager linkManager, PolicyDescription policy)
		{
			string linkSourceExpression = GetLinkExpression(outputParameter.Key, policy, linkManager);

			SimpleInArgumentDescription inArg = new SimpleInArgumentDescription
			{
				Name = outputParameter.Key,
				DisplayName = outputParameter.Value.Item1,
				Type = outputParameter.Value.Item2.GetTypeByLiteral(),
				DisplayValue = (outputParameter.Value.Item3 ?? string.Empty).ToString()
			};

			// A link wins over the stored value: linked parameters become references to the
			// resolved source, and unlinked ones use DisplayValue as a literal.
			if (linkSourceExpression != null)
			{
				inArg.Value.Expression = linkSourceExpression;
				inArg.Value.ExpressionType = InArgumentExpressionType.Reference;
			}
			else
			{
				inArg.Value.Expression = inArg.DisplayValue;
				inArg.Value.ExpressionType = InArgumentExpressionType.Literal;
			}

			return inArg;
		}


		/// <summary>
		/// A null activityObj yields an empty global description. Otherwise activityObj must be the
		/// (parameters, link manager, policy) tuple named in Type, or the cast below throws.
		/// </summary>
		public ActivityDescription Read(object activityObj, RawPolicyData data)
		{
			ActivityDescription result = new ActivityDescription()
			{
				InArguments = Enumerable.Empty<InArgumentDescription>(),
				OutArguments = Enumerable.Empty<OutArgumentDescription>(),
				SubSequences = Enumerable.Empty<SequenceDescription>(),
				IsGlobal = true,
				Type =
					typeof(Tuple<Dictionary<string, Tuple<string, string, object>>, PolicyExecutor.LinkManager, PolicyDescription>),
			};

			if (activityObj == null)
			{
				return result;
			}

			Tuple<Dictionary<string, Tuple<string, string, Object>>, PolicyExecutor.LinkManager, PolicyDescription> outputSpecifics = (Tuple<Dictionary<string, Tuple<string, string, Object>>, PolicyExecutor.LinkManager, PolicyDescription>)activityObj;

			Dictionary<string, Tuple<string, string, object>> outputParametersDictionary = outputSpecifics.Item1;

			PolicyExecutor.LinkManager linkManager = outputSpecifics.Item2;

			PolicyDescription policy = outputSpecifics.Item3;

			// ToList is needed here: a lazy Select would build new argument objects on each
			// enumeration, so the Parent values set in the loop below would be lost.
			result.InArguments = outputParametersDictionary.Select(p => ToInArgumentDescription(p, linkManager, policy)).ToList();

			foreach (InArgumentDescription inArg in result.InArguments)
			{
				inArg.Parent = result;
			}

			return result;
		}

		public IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData data)
		{
			return Enumerable.Empty<object>();
		}

		public void EnsureConsistencyOfDependentData(ActivityDescription activityDescription)
		{

		}

		/// <summary>
		/// Overwrites or adds the parameter entry, then replaces its link. The first existing link
		/// that targets this parameter is removed before any new one is added, so a parameter
		/// switched to a literal ends up unlinked.
		/// </summary>
		public void WriteInArgument(InArgumentDescription inArg, RawPolicyData data)
		{
			string outputParametersMoniker = GetMoniker(GlobalActivityType.OutputParameters);

			var outputParameters = data.OutputParameters;

			// set output parameter based on inArg

			outputParameters[inArg.Name] = new Tuple<string, string, object>(inArg.DisplayName, inArg.StorageType.GetLiteralByType(), inArg.DisplayValue);

			// remove any old dependency
			var dependentTupleRecord = data.LinkManager.hashset.FirstOrDefault(l => l.Item2 == outputParametersMoniker && l.Item4 == inArg.Name);

			if (dependentTupleRecord != null)
			{
				data.LinkManager.hashset.Remove(dependentTupleRecord);
			}

			// add new dependency
			if (inArg.Value.IsReference)
			{
				// A PolicyDescription is rebuilt from the raw data to resolve which out-argument
				// the reference expression points to.
				PolicyReader reader = new PolicyReader(new RawPolicyDataFormat(new ActivityAccessorsCollection(), new SequenceAccessor()));

				PolicyDescription policy = reader.Read(data);

				OutArgumentDescription linkSource = policy.FindLinkSource(inArg);

				if (linkSource == null)
				{
					return;
				}

				// The stored source has the form moniker.argument. For example, an out-argument
				// Result on the activity with moniker M gives "M.Result", the form that
				// ConvertOutputLinkToProperExpression splits.
				string linkSourceExpression = string.Format("{0}.{1}", linkSource.Parent.Moniker, linkSource.Name);

				data.LinkManager.hashset.Add(new Tuple<string, string, string, string>(linkSourceExpression, outputParametersMoniker, string.Empty, inArg.Name));
			}
		}

		public void WriteOutArgument(OutArgumentDescription outArg, RawPolicyData data)
		{
			throw new NotSupportedException("OutputParameters object cannot contain OutArgs.");
		}
	}

	/// <summary>
	/// Reads the InArgs and OutArgs dictionaries by reflection, so activityObj only needs
	/// properties with those names and dictionary types.
	/// </summary>
	public class DynamicArgumentsActivityAccessor : ActivityAccessor
	{
		private Dictionary<string, PolicyExecutor.InArg> GetInArgsDictionary(object activityObj)
		{
			return activityObj.GetType().GetPropertyValue<Dictionary<string, PolicyExecutor.InArg>>(activityObj, "InArgs");
		}

		#region Read

		protected override IEnumerable<string> GetInArgsList(object activityObj, RawPolicyData rawPolicyData)
		{
			Dictionary<string, PolicyExecutor.InArg> inArgsDictionary = GetInArgsDictionary(activityObj);

			return inArgsDictionary.Keys;
		}

		/// <summary>
		/// The value comes from Arg when it is set, otherwise from Item, with ItemProp naming the
		/// property of Item to use; WriteInArgument keeps only one of the two filled.
		/// </summary>
		protected override InArgumentDescription ReadInArgument(object activityObj, string argName, RawPolicyData rawPolicyData)
		{
			PolicyExecutor.InArg inArgument = GetInArgsDictionary(activityObj)[argName];

			return new SimpleInArgumentDescription
			{
				Name = inArgument.Name,
				DisplayName = inArgument.DisplayName,
				Type = inArgument.ArgType.GetTypeByLiteral(),
				DisplayValue = inArgument.DisplayArg,
				Value = ((InArgument)(inArgument.Arg ?? inArgument.Item)).GetValueDescription(),
				SourceValuePropertyName = inArgument.ItemProp
			};
		}

		private Dictionary<string, PolicyExecutor.OutArg> GetOutArgsDictionary(object activityObj)
		{
			return activityObj.GetType().GetPropertyValue<Dictionary<string, PolicyExecutor.OutArg>>(activityObj, "OutArgs");
		}

		/// <summary>
		/// Names of declared OutArgument properties come first, then the dynamic OutArgs keys; a
		/// name present in both is listed twice.
		/// </summary>
		protected override IEnumerable<string> GetOutArgsList(object activityObj, RawPolicyData rawPolicyData)
		{
			Dictionary<string, PolicyExecutor.OutArg>.KeyCollection outArgsDictionary = GetOutArgsDictionary(activityObj).Keys;

			IEnumerable<PropertyInfo> outArguments = activityObj.GetType().GetPropertiesOfType<OutArgument>();
			List<string> res = outArguments.Select(p => p.Name).ToList();
			res.AddRange(outArgsDictionary);

			return res;
		}
		protected override OutArgumentDescription ReadOutArgument(object activityObj, string argName, RawPolicyData rawPolicyData)
		{
			Type activityObjType = activityObj.GetType();

			var outArguments = activityObjType.GetPropertiesOfType<OutArgument>();
			var prop = outArguments.FirstOrDefault(x=>x.Name.Equals(argName));
			// A declared OutArgument property of that name takes precedence over a dynamic entry.
			if (prop != null)
				return base.ReadOutArgument(activityObj, argName, rawPolicyData);


			PolicyExecutor.OutArg outArgument = GetOutArgsDictionary(activityObj)[argName];

			Type argType = outArgument.ArgType.GetTypeByLiteral();

			return new OutArgumentDescription
			{
				Name = outArgument.Name,
				DisplayName = outArgument.DisplayName,
				Type = argType,
				ReferenceValue = outArgument.Arg.GetExpressionString(typeof (VisualBasicReference<>))
			};
		}


		#endregion

		#region WriteArgument

		/// <summary>
		/// Edits the InArgs dictionary of the designer model item found by the parent's moniker. An
		/// entry missing from the dictionary is created, with its ArgType taken from the argument's
		/// actual value type.
		/// </summary>
		public override void WriteInArgument(InArgumentDescription inArg, RawPolicyData data)
		{
			ActivityDescription activity = inArg.Parent;

			ModelItem activityModelItem = data.WorkflowModel.FindByMoniker(activity.Moniker);

			Argument inArgumentExpr = inArg.ToExpression();

			Dictionary<string, PolicyExecutor.InArg> inArgs = (Dictionary<string, PolicyExecutor.InArg>)activityModelItem.Properties["InArgs"].Value.GetCurrentValue();

			if(!inArgs.ContainsKey(inArg.Name))
			{
				inArgs[inArg.Name] = new PolicyExecutor.InArg {ArgType = inArg.ActualValueType.GetLiteralByType()};
			}

			inArgs[inArg.Name].Name = inArg.Name;
			inArgs[inArg.Name].DisplayName = inArg.DisplayName;

			inArgs[inArg.Name].DisplayArg = inArg.DisplayValue;

			// Only one of Arg and Item is filled, depending on whether a source property is named.
			// The unused slot is cleared so a stale expression cannot be read back.
			if (inArg.SourceValuePropertyName == null)
			{
				inArgs[inArg.Name].Arg = inArgumentExpr;
				inArgs[inArg.Name].Item = null;
				inArgs[inArg.Name].ItemProp = null;
			}
			else
			{
				inArgs[inArg.Name].Arg = null;
				inArgs[inArg.Name].Item = inArgumentExpr;
				inArgs[inArg.Name].ItemProp = inArg.SourceValuePropertyName;
			}

			activityModelItem.Properties["InArgs"].SetValue(inArgs);
		}

		public override void WriteOutArgument(OutArgumentDescription outArg, RawPolicyData data)
		{
			ActivityDescription activity = outArg.Parent;

			ModelItem activityModelItem = data.WorkflowModel.FindByMoniker(activity.Moniker);

			Dictionary<string, PolicyExecutor.OutArg> outArgs = (Dictionary<string, PolicyExecutor.OutArg>)activityModelItem.Properties["OutArgs"].Value.GetCurrentValue();
			// Only dynamic entries are handled here. The OutArgument<T> wrapping a
			// VisualBasicReference<T> of ReferenceValue is built by reflection because T is
			// outArg.Type, known only at run time. Only Arg and DisplayName change; ArgType is
			// kept.
			if (outArgs.ContainsKey(outArg.Name))
			{
				Type vbType = typeof(VisualBasicReference<>).MakeGenericType(outArg.Type);
				object refValue = Activator.CreateInstance(vbType, outArg.ReferenceValue);

				Type outArgType = typeof(OutArgument<>).MakeGenericType(outArg.Type);
				OutArgument outArgument = Activator.CreateInstance(outArgType, refValue) as OutArgument;

				outArgs[outArg.Name].Arg = outArgument;
				outArgs[outArg.Name].DisplayName = outArg.DisplayName;

				activityModelItem.Properties["OutArgs"].SetValue(outArgs);
			}
			else
			{
				base.WriteOutArgument(outArg, data);
			}
		}

		#endregion
	}

	public class SwitchActivityAccessor : ActivityAccessor
	{
		/// <summary>
		/// The case sequence is returned before the default option.
		/// </summary>
		public override IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData rawPolicyData)
		{
			PolicyExecutor.SwitchObject switchObject = (PolicyExecutor.SwitchObject)activityObj;

			return new[] { switchObject.CaseSequence, switchObject.DefaultOption };
		}
	}
}
