/*
 * Base command whose public Execute just runs the subclass's PerformCommand.
 */
namespace MassMailing.WPF.Commands
{
	public abstract class BaseCommand
	{
		public void Execute()
		{
			PerformCommand();
		}

		protected abstract void PerformCommand();
	}
}
