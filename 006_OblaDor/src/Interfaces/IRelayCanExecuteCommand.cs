/*
 * Command contract whose Wire takes a DynamicViewModelBase and returns a RelayCommand.
 */
namespace OblaDor.Interfaces
{
    using OblaDor.Base;
    using OblaDor.Commands;

    public interface IRelayCanExecuteCommand
    {
        void ExecuteCommand();

        bool CanExecuteCommand();

        RelayCommand Wire(DynamicViewModelBase i_Vm);
    }
}
