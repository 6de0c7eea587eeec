/*
 * Ties a window view to a view model type by reporting the type argument and holding a typed
 * instance.
 */
namespace OblaDor.Base
{
    using System;

    public class MvvmViewBase<TViewModel> : MvvmWindowViewBase where TViewModel : class
    {
        protected virtual TViewModel ViewModel { get; set; }

        protected internal override Type GetViewModelType()
        {
            return typeof(TViewModel);
        }
    }
}
