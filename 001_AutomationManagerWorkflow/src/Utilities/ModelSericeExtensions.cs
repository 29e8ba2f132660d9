using System.Linq;
using System.Activities.Presentation.Services;
using PolicyExecutor;

namespace AutomationManager.Workflow.Utilities
{
    /// <summary>
    /// Contains extension methods for <see cref="ModelService"/>.
    /// </summary>
    public static class ModelSericeExtensions
    {
        /// <summary>
        /// Searches for an activity (as a <see cref="System.Activities.Presentation.Model.ModelItem"/>) using a <paramref name="moniker"/> — unique identifier for activities.
        /// </summary>
        /// <param name="service">A <see cref="ModelService"/> used to search for activities.</param>
        /// <param name="moniker">A moniker for activity to search for.</param>
        /// <returns>Returns a founded <see cref="System.Activities.Presentation.Model.ModelItem"/>. Returns default value if nothing has been found.</returns>
        public static System.Activities.Presentation.Model.ModelItem FindByMoniker(this ModelService service, string moniker)
        {
            // Only ScriptActivity items are searched, and an item without a Moniker property or
            // value is skipped.
            return service.Find(service.Root, typeof(ScriptActivity)).FirstOrDefault(mi =>
                mi.Properties["Moniker"] != null &&
                mi.Properties["Moniker"].Value != null &&
                (string)mi.Properties["Moniker"].Value.GetCurrentValue() == moniker);
        }
    }
}
