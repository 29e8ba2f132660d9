/*
 * Holds how a request is scheduled: a schedule type, its value and an optional expiry, all set
 * once by the constructor and exposed through read-write properties.
 */
namespace dradaria.agent.framework
{
	public class DTO_Request_Schedule
	{
		public System.String ScheduleType
		{
			get
			{
				return scheduleType;
			}
			
			set
			{
				scheduleType = value;
			}
			
		}
		public System.String ScheduleValue
		{
			get
			{
				return scheduleValue;
			}
			
			set
			{
				scheduleValue = value;
			}
			
		}
		/// <summary>
		/// Nullable, so a schedule with no expiry carries null here.
		/// </summary>
		public System.Nullable<System.DateTime> ScheduleExpiry
		{
			get
			{
				return scheduleExpiry;
			}
			
			set
			{
				scheduleExpiry = value;
			}
			
		}
		private System.String scheduleType;
		private System.String scheduleValue;
		private System.Nullable<System.DateTime> scheduleExpiry;
		
		public DTO_Request_Schedule(System.String type, System.String value, System.Nullable<System.DateTime> expiry)
		{
			ScheduleType = type;
			ScheduleValue = value;
			ScheduleExpiry = expiry;
		}
	}
}
