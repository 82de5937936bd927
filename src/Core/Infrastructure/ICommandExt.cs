/*
 * Adds one parameterless ChangeCanExecute method to the standard ICommand contract.
 */
using System.Windows.Input;

namespace Lightning.MAUI.Core.Infrastructure
{
    public interface ICommandExt : ICommand
    {
        void ChangeCanExecute();
    }
}
