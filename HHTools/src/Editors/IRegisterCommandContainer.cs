/*
 * Lets a container register its delegate commands in one call.
 */
namespace HHTools.Editors
{
    public interface IRegisterCommandContainer
    {
        void RegisterDelegateCommands();
    }
}
