// Stand-in for Panda BT: Task (the status of the task being ticked) and the [Task] attribute.
namespace Panda
{
	internal enum Status { Running, Succeeded, Failed }

	// Marks a method of a MonoBehaviour as a task the behaviour tree script can call.
	[System.AttributeUsage(System.AttributeTargets.Method)]
	public class TaskAttribute : System.Attribute {}

	public class Task
	{
		public static Task current;// the task being ticked, set before its method is called

		internal Status mStatus;

		public void Succeed() { mStatus = Status.Succeeded; }

		public void Fail() { mStatus = Status.Failed; }
	}
}
