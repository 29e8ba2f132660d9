namespace AutomationManager.Workflow
{
    /// <summary>
    /// Pairs a collection of activity accessors with the SequenceAccessor that reads sequences and
    /// adds variables, both set once in the constructor.
    /// </summary>
    public class RawPolicyDataFormat
    {
        public ActivityAccessorsCollection ActivityAccessors { get; private set; }
        public SequenceAccessor SequenceAccessor { get; private set; }

        public RawPolicyDataFormat(ActivityAccessorsCollection activityAccessors, SequenceAccessor sequenceAccessor)
        {
            this.ActivityAccessors = activityAccessors;
            this.SequenceAccessor = sequenceAccessor;
        }
    }
}
