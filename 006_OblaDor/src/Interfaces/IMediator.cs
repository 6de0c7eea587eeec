/*
 * Contract for a mediator that routes messages, keyed by any TMessage value, to registered
 * Action<object> callbacks. It also links registering objects as parent and child and can
 * unregister one instance at a time. PelteLioCore registers Mediator.Instance under this
 * interface, so resolving IMediator yields that one object.
 */
namespace OblaDor.Interfaces
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    public enum Options
    {
        Default,
        RecieveMissedNotifies
    }

    public interface IMediator
    {
        void Register<TMessage>(TMessage i_message, Action<object> i_callback, Options i_option = Options.Default);

        /// <summary>
        /// NotifyColleagues returns a Task and TriggerColleagues returns void; both take an
        /// optional argument object plus caller details that the compiler fills in.
        /// </summary>
        Task NotifyColleagues<TMessage>(
            TMessage i_message, object i_args = null, bool i_onlyLast = false,
            [CallerMemberName] string i_caller = null, [CallerFilePath] string i_filePath = null,
            [CallerLineNumber] int i_line = 0);

        void TriggerColleagues<TMessage>(
            TMessage i_message, object i_args = null, bool i_onlyLast = false, [CallerMemberName] string i_caller = null,
            [CallerFilePath] string i_filePath = null, [CallerLineNumber] int i_line = 0);

        /// <summary>
        /// This overload takes no key or callback; UnRegister(Action&lt;object&gt;) below targets a
        /// single callback.
        /// </summary>
        void UnRegister();

        bool IsRegistered<TParent, TMessage>(TParent i_parent, TMessage i_message) where TParent : class;

        void UnRegisterInstance<TInstance>(TInstance i_obj) where TInstance : class;

        void CreateChildRelationship<TParent, TChild>(TParent i_parentObject, TChild i_vm)
            where TParent : class where TChild : class;

        void DestroyChildRelationship<TParent, TChild>(TParent i_parent, TChild i_child)
            where TParent : class where TChild : class;

        void UnRegister(Action<object> i_callback);

        bool IsRegistered<TInstance>(TInstance i_obj) where TInstance : class;

        bool IsKeyRegistered<TMessage>(TMessage i_message);

        void EmptyHoldingPen<TMessage>(TMessage i_message);
    }
}
