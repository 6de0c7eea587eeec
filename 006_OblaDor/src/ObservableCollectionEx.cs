/*
 * Mirrors each change made to this collection into a second collection, SynchronizedCollection, by
 * queuing the same edit through a dispatcher helper so the mirror is edited on the UI thread.
 * Because OnCollectionChanged never calls the base method, this collection's own CollectionChanged
 * event is not raised, and changes show up only in the mirror.
 */
namespace OblaDor
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;

    using Unity;

    using OblaDor.Helpers;

    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        /// <summary>
        /// While this is null, changes are dropped and not replayed once it is set, so the mirror
        /// has to hold the same items as this collection when it is assigned.
        /// </summary>
        private ObservableCollection<T> _mUICollection;
        private static readonly IDispatcherHelper _dispatcher;

        /// <summary>
        /// Runs once per closed generic type; any exception from Resolve leaves the shared
        /// DispatcherHelper.Instance in use for every instance of that type.
        /// </summary>
        static ObservableCollectionEx()
        {
            try
            {
                _dispatcher = IoC.UnityContainer.Resolve<IDispatcherHelper>();
            }
            catch
            {
                _dispatcher = DispatcherHelper.Instance;
            }
        }

        public ObservableCollection<T> SynchronizedCollection
        {
            get { return _mUICollection; }
            set { _mUICollection = value; }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs i_E)
        {
            if (_mUICollection == null)
            {
                return;
            }

            // BlockReentrancy covers only the queuing; the edits themselves run later on the
            // dispatcher, after this block has been disposed.
            using (BlockReentrancy())
            {
                switch (i_E.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        // Each lambda reads the captured event args when it runs, and queued edits
                        // apply in order, so indices line up as long as the mirror started with
                        // the same items. Example: two items added at index 3 go in at 3 and 4.
                        _dispatcher.BeginInvoke(
                            () =>
                            {
                                for (int index = 0; index < i_E.NewItems.Count; ++index)
                                {
                                    _mUICollection.Insert(
                                        index + i_E.NewStartingIndex, (T)i_E.NewItems[index]);
                                }
                            });
                        break;
                    case NotifyCollectionChangedAction.Move:

                        _dispatcher.BeginInvoke(
                            () =>
                            {
                                // A one-item move uses Move; a block of items is copied out,
                                // removed one by one at the old index, then reinserted from the
                                // new index. Example: old index 2, count 2, new index 5 takes the
                                // items at 2 and 3 and inserts them at 5 and 6.
                                if (i_E.OldItems.Count == 1)
                                {
                                    _mUICollection.Move(i_E.OldStartingIndex, i_E.NewStartingIndex);
                                }
                                else
                                {
                                    List<T> itemsMoved =
                                        _mUICollection.Skip(i_E.OldStartingIndex)
                                            .Take(i_E.OldItems.Count)
                                            .ToList();

                                    for (int index = 0; index < i_E.OldItems.Count; ++index)
                                    {
                                        _mUICollection.RemoveAt(i_E.OldStartingIndex);
                                    }

                                    for (int index = 0; index < itemsMoved.Count; ++index)
                                    {
                                        _mUICollection.Insert(
                                            index + i_E.NewStartingIndex, itemsMoved[index]);
                                    }
                                }
                            });
                        break;
                    case NotifyCollectionChangedAction.Remove:

                        _dispatcher.BeginInvoke(
                            () =>
                            {
                                // Removing at the same index repeatedly works because each removal
                                // shifts the next item down; removing three items from index 4
                                // calls RemoveAt(4) three times.
                                for (int index = 0; index < i_E.OldItems.Count; ++index)
                                {
                                    _mUICollection.RemoveAt(i_E.OldStartingIndex);
                                }
                            });
                        break;
                    case NotifyCollectionChangedAction.Replace:

                        _dispatcher.BeginInvoke(
                            () =>
                            {
                                for (int index = 0; index < i_E.NewItems.Count; ++index)
                                {
                                    _mUICollection[index + i_E.NewStartingIndex] =
                                        (T)i_E.NewItems[index];
                                }
                            });
                        break;
                    case NotifyCollectionChangedAction.Reset:

                        _dispatcher.BeginInvoke(
                            () =>
                            {
                                // ObservableCollection.Clear raises Reset with no NewItems, so in
                                // that case the mirror is only emptied.
                                _mUICollection.Clear();
                                if (i_E.NewItems != null)
                                {
                                    foreach (T item in i_E.NewItems)
                                    {
                                        _mUICollection.Add(item);
                                    }
                                }
                            });
                        break;
                }
            }
        }
    }
}
