/*
 * Parameterised counterpart of IRelayCanExecuteCommand: execute and can-execute take a TArg, and
 * Wire returns RelayCommand<TArg>.
 */
namespace OblaDor.Interfaces
{
    using OblaDor.Base;
    using OblaDor.Commands;

    public interface IRelayCanExecuteParamCommand<TArg>
    {
        void ExecuteCommand(TArg i_Param);

        bool CanExecuteCommand(TArg i_param);

        RelayCommand<TArg> Wire(DynamicViewModelBase i_Vm);
    }
}
