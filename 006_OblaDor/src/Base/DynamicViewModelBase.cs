namespace OblaDor.Base
{
    /// <summary>
    /// Base of the view models that wire their commands through IRelayCanExecuteCommand.
    /// </summary>
    public abstract class DynamicViewModelBase : MvvmViewModelBase
    {
    }
}
