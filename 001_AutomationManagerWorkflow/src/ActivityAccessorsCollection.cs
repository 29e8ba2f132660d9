/*
 * Maps object types to the accessor that reads and writes them. Script-running activities get
 * dynamic-argument accessors, and branch and loop activities get accessors that expose their
 * nested sequences. Start and output parameter data get their own accessors, and any other
 * Activity falls back to the plain ActivityAccessor.
 */
using AutomationManager.Workflow.ActivityAccessors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AutomationManager.Workflow
{
    public class ActivityAccessorsCollection: IEnumerable<IActivityAccessor>
    {
        private readonly Dictionary<Type, IActivityAccessor> _collection = new Dictionary<Type, IActivityAccessor>();

        public ActivityAccessorsCollection()
        {
            // Each registration creates its own accessor instance, so enumerating the collection
            // yields eleven accessors, three of them dynamic-argument ones.
            _collection.Add(typeof(PolicyExecutor.RunPolicy), new DynamicArgumentsActivityAccessor());
            _collection.Add(typeof(PolicyExecutor.RunScript), new DynamicArgumentsActivityAccessor());
            _collection.Add(typeof(PolicyExecutor.RunPowerShellScript), new DynamicArgumentsActivityAccessor());
            _collection.Add(typeof(PolicyExecutor.IfObject), new IfActivityAccessor());
            _collection.Add(typeof(PolicyExecutor.IfElse), new IfElseActivityAccessor());
            _collection.Add(typeof(PolicyExecutor.ForEachLoop), new ForEachActivityAccessor());
            _collection.Add(typeof(PolicyExecutor.SwitchObject), new SwitchActivityAccessor());
            _collection.Add(typeof(PolicyExecutor.CaseObject), new CaseActivityAccessor());
            _collection.Add(typeof(IEnumerable<StartParameterDescription>), new StartParametersAccessor());
            _collection.Add(typeof(Tuple<Dictionary<string, Tuple<string, string, object>>, PolicyExecutor.LinkManager, PolicyDescription>), new OutputParametersAccessor());
            // The Activity key matches every activity, so it is added last, after the specific
            // types.
            _collection.Add(typeof(System.Activities.Activity), new ActivityAccessor());
        }

        public IActivityAccessor GetAccessorByType(Type type)
        {
            // Takes the first key in dictionary enumeration order that is assignable from the
            // type, so a List<StartParameterDescription> matches the
            // IEnumerable<StartParameterDescription> key. A type that no key covers gives null.
            var accessorType = _collection.Keys.FirstOrDefault(t => t.IsAssignableFrom(type));
            if (accessorType == null)
                return null;
            return _collection[accessorType];
        }

        public IActivityAccessor GetAccessor(object obj)
        {
            return GetAccessorByType(obj.GetType());
        }

        public IEnumerator<IActivityAccessor> GetEnumerator()
        {
            return _collection.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
