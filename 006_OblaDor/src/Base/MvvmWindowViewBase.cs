/*
 * Base window for views that either build their view model at construction or leave that to lazy
 * loading, and that expose a State dependency property for the lazy path. The constructor clears
 * DataContext first. It then calls MvvmBase.LoadViewModel when creation is forced, or
 * MvvmBase.ResolveLazyLoading with the core settings otherwise. Every dependency property change
 * goes to MvvmBase.ResolvePropertyChanged before the Window base handling runs.
 */
using System.ComponentModel;
using System.Windows;
using OblaDor.Utils;

namespace OblaDor.Base
{
    /// <summary>
    ///     Abstract MvvmWindowViewBase class, view must inherit from this.
    /// </summary>
    public abstract class MvvmWindowViewBase : Window, INotifyPropertyChanged
    {
        #region Variable

        /// <summary>
        /// Each subclass returns the type of its view model. It is protected internal so other code
        /// in this assembly can reach it.
        /// </summary>
        protected internal abstract System.Type GetViewModelType();

        /// <summary>
        ///     Because we need a static dependency property we have to define a complete new dependency property in our View.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof (States), typeof (MvvmWindowViewBase),
                new PropertyMetadata(States.Unloaded));

        #endregion

        #region Properties

        private IPelteLioCoreSettings Settings { get; set; }

        [System.ComponentModel.Description("Set the core settings IsLazyViewModelLoading = true then set this flag to loaded or unloaded to trigger the correct events in the view models")]
        [System.ComponentModel.Category("PelteLio LazyViewModelLoading")]
        public States State
        {
            get { return (States)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        #endregion

        #region c'Tor

        protected MvvmWindowViewBase(bool i_ForceViewModelCreation = false)
        {
            // DataContext is cleared locally before either path. This keeps a value inherited from
            // a parent element from acting as the view model before the MvvmBase calls below run.
            this.DataContext = null;

            if (i_ForceViewModelCreation)
            {
                MvvmBase.LoadViewModel(this);
            }
            else
            {
                MvvmBase.ResolveLazyLoading(this.Settings, this);
            }
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Protected Method

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs i_E)
        {
            MvvmBase.ResolvePropertyChanged(i_E, this);
            base.OnPropertyChanged(i_E);
        }

        #endregion
    }
}
