/*
 * Contract for raising property-changed and can-execute-changed notifications by name.
 */
namespace OblaDor.Base
{
    public interface ISupportDependsUpon
    {
        void RaisePropertyChanged(string name);

        void RaiseCanExecuteChangedEvent(string i_canExecuteName);
    }
}
