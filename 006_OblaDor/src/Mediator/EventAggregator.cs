/*
 * Exposes one shared Prism event aggregator: every instance and the static Instance hand out
 * events from the same static aggregator, so publishers and subscribers meet whichever they use.
 */
using Microsoft.Practices.Prism.PubSubEvents;
using OblaDor.Attributes;

namespace OblaDor.Mediator
{
	[PelteLioIoc ( PelteLioIocBehavior.AutoRegisterProtected, PelteLioIocType.Class, PelteLioIocLifetime.Singleton )]
	public class EventAggregator :  IEventAggregator
	{
		private static readonly IEventAggregator _aggregator = new Microsoft.Practices.Prism.PubSubEvents.EventAggregator();

		public static IEventAggregator Instance => _aggregator;

		public TEventType GetEvent < TEventType > ( ) where TEventType : EventBase, new ( )
		{
			return _aggregator.GetEvent < TEventType > ( );
		}
	}
}
