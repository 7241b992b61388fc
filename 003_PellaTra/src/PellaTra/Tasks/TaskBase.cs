/*
 * Base for the background tasks: the internal Execute stores a cancellation token, builds an
 * ApiLogic bound to it, then runs the subclass's Execute.
 */
using System.Threading;
using PellaTra.Logic;

namespace PellaTra.Tasks
{
	public abstract class TaskBase
	{
		~TaskBase()
		{
			ApiLogic = null;
		}

		public abstract void Execute();

		public abstract TaskEnum TaskEnum { get; }

		public abstract bool RaiseEvents { get; }

		public abstract int MessageId { get; }
		public abstract int ErrorMessageId { get; }

		public abstract string GetResult();

		protected CancellationToken Token { get; private set; }

		internal void Execute(CancellationToken ThisToken)
		{
			Token = ThisToken;

			// Subclasses call ApiLogic inside Execute, so it must exist before the call below.
			ApiLogic = new ApiLogic(Token);

			Execute();
		}

		public bool IsErrors { get; set; }

		internal ApiLogic ApiLogic { get; private set; }
	}
}
