/*
 * Holds command-line executor state: the constructor sets no business logic, the default command,
 * an empty action path and no search string.
 */
using AutoRip;
using ManagedInterfaces;

internal class RipperCommandLineExecutor : ICommandLineExecutor
{
	protected IRadioBussinessLogic businessLogic;

	protected string actionFilePath;

	protected ECommandType cmdAction;

	protected string searchString;

	public RipperCommandLineExecutor()
	{
		businessLogic = null;
		cmdAction = default(ECommandType);
		actionFilePath = string.Empty;
		searchString = null;
	}
}
