/*
 * Exposes one event object for each mobile command outcome: success, failure, photo, this-or-that
 * and share.
 */
namespace LorbeRel
{
	public interface IMobileCommandManager
    {
		MobileCommandEvent CommandSucceed { get; }

		MobileCommandEvent CommandTakePhoto { get; }

		MobileCommandEvent CommandFailed { get; }

		MobileCommandEvent CommandThisOrThat { get; }
		MobileCommandEvent CommandShare { get; }
    }
}
