/*
 * Reflects over a workflow activity object to describe its input and output arguments and its
 * identity, and writes edited argument values back through the designer's model tree. Reading
 * follows the base class template. The argument names come from the activity's InArgument and
 * OutArgument properties, and each name is looked up in the activity's metadata from the
 * ObjectMetadataProvider. Companion properties with the suffixes _DisplayArg, _Item, _ItemProp and
 * _Type hold display text, variable-sourced values and the declared type. Writing finds the model
 * item by the parent description's moniker, so a description must have been read and given a
 * parent before it can be written.
 */
using AutomationManager.Common.Helpers;
using AutomationManager.Workflow.Utilities;
using Microsoft.VisualBasic.Activities;
using PolicyExecutionEngine.Metadata;
using System;
using System.Activities;
using System.Activities.Presentation.Model;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AutomationManager.Workflow.ActivityAccessors
{
    public class ActivityAccessor : ActivityAccessorBase
    {
        /// <summary>
        /// Every InArgument-typed property counts as an input except AssemblyName and the _Item
        /// companions, because ReadInArgument folds those into their main argument; a Path and
        /// Path_Item pair yields only Path.
        /// </summary>
        protected override IEnumerable<string> GetInArgsList(object activityObj, RawPolicyData rawPolicyData)
        {
            var argsList = activityObj.GetType().GetPropertiesOfType<InArgument>().Select(p => p.Name);
            argsList = argsList.Where(n => n != "AssemblyName");
            argsList = argsList.Where(n => !n.EndsWith("_Item"));
            return argsList;
        }

        protected override InArgumentDescription ReadInArgument(object activityObj, string argName, RawPolicyData rawPolicyData)
        {
            var objType = activityObj.GetType();
            var objMetadata = rawPolicyData.ObjectMetadataProvider.GetMetadata(objType);
            // First throws when the metadata has no input parameter with this name, so every
            // listed argument must be described in the activity's metadata.
            var paramMetadata = objMetadata.InputParameters.First(p => p.Name == argName);
            var prop = objType.GetAccesibleProperty(argName);

            var propertyName = prop.Name;
            var displayArgPropName = propertyName + "_DisplayArg";
            var itemArgPropName = propertyName + "_Item";
            var itemPropPropName = propertyName + "_ItemProp";

            var displayArgText = objType.GetPropertyValueOrDefault<string>(activityObj, displayArgPropName);


            var arg = prop.GetValue(activityObj, null) as InArgument;
            var itemArg = objType.GetPropertyValueOrDefault<InArgument>(activityObj, itemArgPropName);
            // The value prefers the _Item companion's description, then the main argument's, and
            // falls back to an empty InArgumentValue when both give null.
            var argValue = itemArg.GetValueDescription() ?? arg.GetValueDescription() ?? new InArgumentValue();
            var itemPropName = objType.GetPropertyValueOrDefault<string>(activityObj, itemPropPropName);

            InArgumentDescription argDescription = null;
            // The metadata decides the kind of description. Without SupportedTypes it is a simple
            // argument typed by the T of InArgument<T>. With SupportedTypes, UseSameTypeAs takes
            // precedence and ties the type to another argument; otherwise any supported type is
            // allowed. UseSameTypeAs is looked at only when SupportedTypes is set.
            if (paramMetadata.SupportedTypes == null)
                argDescription = new SimpleInArgumentDescription { Type = prop.PropertyType.GetGenericArguments().FirstOrDefault() };
            else if (paramMetadata.UseSameTypeAs != null)
                argDescription = new SameTypeInArgumentDescription { PrimaryArgumentName = paramMetadata.UseSameTypeAs };
            else
                argDescription = new MultitypedInArgumentDescription { Types = paramMetadata.SupportedTypes };

            argDescription.Name = propertyName;
            argDescription.DisplayName = prop.Name;
            argDescription.DisplayValue = displayArgText;
            argDescription.Value = argValue;
            // Names the property of the _Item source that supplies the value; a non-null value
            // here makes WriteInArgument route the expression into the _Item companion.
            argDescription.SourceValuePropertyName = itemPropName;
            argDescription.IsGlobalVariablesOnly = paramMetadata.IsGlobalVariablesOnly;

            return argDescription;
        }

        /// <summary>
        /// Writes through the ModelItem properties inside an edit scope, not through the activity
        /// object. Companion properties that are absent are skipped, and an absent main property
        /// ends the call before any edit begins.
        /// </summary>
        public override void WriteInArgument(InArgumentDescription inArg, RawPolicyData data)
        {
            var model = data.WorkflowModel.FindByMoniker(inArg.Parent.Moniker);
            var linkChangePropName = ReflectionHelper.GetPropertyName((PolicyExecutor.ScriptActivity @_) => @_.m_bTextLinkChange);

            var linkChangeProp = model.Properties[linkChangePropName];
            var mainArgProp = model.Properties[inArg.Name];
            var displayArgProp = model.Properties[inArg.Name + "_DisplayArg"];
            var itemArgProp = model.Properties[inArg.Name + "_Item"];
            var itemPropProp = model.Properties[inArg.Name + "_ItemProp"];
            var typeProp = model.Properties[inArg.Name + "_Type"];

            if (mainArgProp == null)
                return;

            var editMode = model.BeginEdit();
            // Example: an activity has Path_Item and Path_ItemProp, and SourceValuePropertyName is
            // Name. Path is then set to null, Path_Item gets the expression typed as object, and
            // Path_ItemProp gets Name. Without a source name, Path gets the typed expression and
            // Path_Item is cleared to null.
            bool hasVariableFeatures = itemArgProp != null && itemPropProp != null;
            bool passExpressionToVariableFeature = hasVariableFeatures && inArg.SourceValuePropertyName != null;
            InArgument primaryArgExpr = passExpressionToVariableFeature ? null : inArg.ToExpression();
            InArgument variableArg = passExpressionToVariableFeature ? inArg.ToExpression(typeof(object)) : null;


            // The link-change flag is raised before any property changes and lowered only after
            // Complete, so it stays true for every change made inside the edit scope.
            linkChangeProp.SetValue(true);
            if (displayArgProp != null)
                displayArgProp.SetValue(inArg.DisplayValue);
            mainArgProp.SetValue(primaryArgExpr);
            if (hasVariableFeatures)
            {
                itemArgProp.SetValue(variableArg);
                itemPropProp.SetValue(inArg.SourceValuePropertyName);
            }

            if (typeProp != null)
                typeProp.SetValue(inArg.ActualValueType);

            editMode.Complete();
            linkChangeProp.SetValue(false);
        }




        /// <summary>
        /// Builds OutArgument&lt;T&gt; around VisualBasicReference&lt;T&gt; by reflection, since T
        /// is known only at run time. For Type string and ReferenceValue result, it assigns an
        /// OutArgument&lt;string&gt; that references result. It uses no edit scope or link-change
        /// flag.
        /// </summary>
        public override void WriteOutArgument(OutArgumentDescription outArg, RawPolicyData data)
        {
            var model = data.WorkflowModel.FindByMoniker(outArg.Parent.Moniker);
            var typeOfVariable = typeof(VisualBasicReference<>).MakeGenericType(outArg.Type);
            var reference = Activator.CreateInstance(typeOfVariable, outArg.ReferenceValue);
            var typeOfArgument = typeof(OutArgument<>).MakeGenericType(outArg.Type);
            var argument = Activator.CreateInstance(typeOfArgument, reference);
            model.Properties[outArg.Name].SetValue(argument);
        }

        protected override IEnumerable<string> GetOutArgsList(object activityObj, RawPolicyData rawPolicyData)
        {
            return activityObj.GetType().GetPropertiesOfType<OutArgument>().Select(p => p.Name);
        }

        /// <summary>
        /// Maps an output parameter's nested property metadata to descriptions, or returns null
        /// when the parameter or its property list is absent. The Select is lazy and runs again on
        /// each enumeration.
        /// </summary>
        private IEnumerable<ComplexObjectPropertyDescription> GetComplexObjectProperties(ObjectMetadata objectMetadata, string propertyName)
        {
            var propertyMetadata = objectMetadata.OutputParameters.FirstOrDefault(p => p.Name == propertyName);
            if (propertyMetadata == null)
                return null;
            if (propertyMetadata.Properties == null)
                return null;
            return propertyMetadata.Properties.Select(p =>
            new ComplexObjectPropertyDescription
            {
                Name = p.Name,
                DisplayName = p.Label,
                Type = p.Type,
                Description = p.Description
            });
        }

        /// <summary>
        /// Outputs take their display name and description from metadata; First throws when the
        /// property has no matching output parameter.
        /// </summary>
        protected override OutArgumentDescription ReadOutArgument(object activityObj, string argName, RawPolicyData rawPolicyData)
        {
            var objType = activityObj.GetType();
            var property = objType.GetAccesibleProperty(argName);
            var outArg = property.GetValue(activityObj, null) as OutArgument;
            var classMetadata = rawPolicyData.ObjectMetadataProvider.GetMetadata(objType);
            var propertyMedata = classMetadata.OutputParameters.First(a => a.Name == property.Name);
            return new OutArgumentDescription
            {
                Name = property.Name,
                DisplayName = propertyMedata.DisplayName,
                Description = propertyMedata.Description,
                Type = property.PropertyType.GetGenericArguments().FirstOrDefault(),
                ReferenceValue = outArg.GetExpressionString(typeof(VisualBasicReference<>)),
                ComplexObjectProperties = GetComplexObjectProperties(classMetadata, property.Name),
            };
        }


        /// <summary>
        /// The metadata lookup here tolerates null and leaves TypeDescription null. Only
        /// ScriptActivity instances get a Moniker, which the Write methods need to find the model
        /// item.
        /// </summary>
        protected override ActivityDescription ReadBasicData(object activityObj, RawPolicyData rawPolicyData)
        {
            var activity = (Activity)activityObj;
            var type = activity.GetType();
            var objectMetadata = rawPolicyData.ObjectMetadataProvider.GetMetadata(type);
            var activityDescription = objectMetadata?.Description;
            var description = new ActivityDescription
            {
                Type = type,
                DisplayName = activity.DisplayName,
                TypeDescription = activityDescription
            };
            if (activity is PolicyExecutor.ScriptActivity)
                description.Moniker = (activity as PolicyExecutor.ScriptActivity).Moniker;
            return description;
        }

        /// <summary>
        /// A plain activity has no nested sequences; container accessors override this.
        /// </summary>
        public override IEnumerable<object> GetSubSequenceObjects(object activityObj, RawPolicyData rawPolicyData)
        {
            return Enumerable.Empty<object>();
        }
    }
}
