/*
 * Notification delegates and a queue contract whose enqueue methods each have an overload taking a
 * Notification.
 */
namespace dradaria.agent.framework.util
{
	public delegate void Notification();
	public delegate void Notification<TResult>(TResult result);

	public interface ITTUD
	{
		bool HasPendingItem
		{
			get;
		}

		void Enqueue();
		void Enqueue(Notification completeNotification);
		void EnqueueReplace();
		void EnqueueReplace(Notification completeNotification);		
	}	
}
