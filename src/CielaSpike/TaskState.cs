/*
 * Lists the five states a task can be in: init, running, done, cancelled or error.
 */
namespace CielaSpike
{
	public enum TaskState
	{
		Init,
		Running,
		Done,
		Cancelled,
		Error
	}
}
